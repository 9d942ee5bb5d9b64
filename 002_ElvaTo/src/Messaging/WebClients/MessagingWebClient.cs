/*
 * Talks to a messaging server over HTTP: chats, users, messages, attachments, subscriptions and
 * polling, plus a health ping. Every operation takes a frame number for log correlation and awaits
 * the registry service so the messaging endpoint is known. It then checks that endpoint's version
 * against MaxSupportedVersion before doing any work. A supported call is passed to the
 * authenticator as a lambda; the lambda builds a URL with MessagingRegistry and sends it through
 * the one shared web client. An unsupported endpoint is logged as a warning and ends in
 * NotSupportedException("Messaging"), while Ping instead records the outcome in the shared Status
 * object it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Messaging.Shared.Parameters;
using Newtonsoft.Json;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Authenticator;
using ElvaTo.Core;
using ElvaTo.Core.Helpers;
using ElvaTo.Core.RegistryService;
using ElvaTo.Exceptions;
using ElvaTo.Helpers;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebClient;
using ElvaTo.WebClient.Models;
using ElvaTo.WebServices;
using Plugin.Connectivity;
using ElvaTo.Core.ServerManagement;

namespace ElvaTo.Messaging.WebClients
{
    /// <summary>
    /// http(s) base 64 messages server web client
    /// </summary>
    public class MessagingWebClient : IMessagingDataProvider, IPingableService
    {
        /// <summary>
        /// Upper bound on the endpoint VersionNumber this client accepts; every operation and the
        /// ping compare against it before making a request.
        /// </summary>
        public const string MaxSupportedVersion = "2.0";

        /// <summary>
        /// Single web client created in the constructor and reused for every request this instance
        /// makes; requests reach it only from inside the authenticator's Request lambdas.
        /// </summary>
        private readonly IWebClient _primaryWebClient;
        /// <summary>
        /// Wraps every request: each method hands it a lambda that receives beginRequest and pair
        /// and forwards both to the web client call.
        /// </summary>
        private readonly IAuthenticator _authenticator;
        /// <summary>
        /// Builds the per-operation URLs from the endpoint's base Url and, for some calls, extra
        /// identifiers or a form-encoded query.
        /// </summary>
        private readonly MessagingRegistry _registry;

        /// <summary>
        /// Source of the messaging endpoint; EnsureLoaded is awaited before every read of
        /// MessagingEndPoint.Value so the value is populated first.
        /// </summary>
        private readonly IRegistryService _registryService;

        /// <summary>
        /// One status object for the messaging feature, created once and mutated in place by Ping,
        /// so callers holding it see the latest ping result.
        /// </summary>
        public FeatureStatus Status { get; }

        public MessagingWebClient(IAuthenticator authenticator, IRegistryService registryService)
        {
            // The feature key ties this status to messaging in ServerHealthManager; Ping later
            // overwrites Accessible, Error and Loading.
            Status = new FeatureStatus(ServerHealthManager.Features.Messaging, false);

            // Both dependencies are required; a null argument throws immediately instead of
            // failing on first use.
            _registryService = registryService ?? throw new ArgumentNullException(nameof(registryService));
            _primaryWebClient = new WebClient.WebClient();
            _authenticator = authenticator ?? throw new ArgumentNullException(nameof(authenticator));
            _registry = new MessagingRegistry();
        }

        #region IPingableService implementation

        /// <summary>
        /// Reports whether the server exposes a messaging endpoint this client can handle, without
        /// touching Status.
        /// </summary>
        public async Task<bool> IsSupported(CancellationToken token)
        {
            // Any failure, including cancellation or a registry load error, is swallowed and
            // reported as unsupported.
            try
            {
                // Frame 0 is passed here rather than a fresh frame number, so this check is not
                // tied to a numbered log frame.
                await _registryService.EnsureLoaded(token, 0);

                // The pattern match yields false for a null endpoint, so a missing endpoint and a
                // version above MaxSupportedVersion both return false.
                return _registryService.MessagingEndPoint.Value is ServiceEndpoint endPoint &&
                       endPoint.VersionNumber <= MaxSupportedVersion;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes Status from a live request and returns that same object; ordinary errors are
        /// folded into Status, while cancellations are rethrown after marking it inaccessible.
        /// </summary>
        public async Task<FeatureStatus> Ping(CancellationToken token)
        {
            // Frame number taken once so the registry load, the request and every log line of this
            // ping share it.
            var frame = AppConfiguration.Config.GetFrameNumber();
            // Declared outside the try so the catch blocks can still include it in their log
            // lines; it stays null if the registry load fails.
            ServiceEndpoint endPoint = null;

            try
            {
                // reset messages
                Status.Error = null;

                // get registry service
                await _registryService.EnsureLoaded(token, frame);
                // Read only after EnsureLoaded completes; may still be null, which the next check
                // turns into an exception.
                endPoint = _registryService.MessagingEndPoint.Value;

                // log
                Messager.LogTrace("[MESSAGING]", $"[{frame}] Pinging {endPoint}...");

                // ensure proper registry version
                if (endPoint == null || endPoint.VersionNumber > MaxSupportedVersion)
                {
                    // Thrown inside the try, so the general catch below records the message in
                    // Status.Error and returns Status instead of propagating.
                    throw new Exception(AppResources.ExceptionServiceNotSupported);
                }

                // make request
                var errorModel = await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.GetJson<ErrorModel>(_registry.PingMessaging(endPoint.Url), beginRequest, pair, frame, token));

                // error returned
                if (errorModel != null)
                {
                    // A non-null ErrorModel is logged and its Message becomes Status.Error, but it
                    // does not by itself make the feature inaccessible.
                    Messager.LogDebug("[MESSAGING]", $"[{frame}] Ping {endPoint} error returned: Code={errorModel.Code} Message={errorModel.Message}");
                    // Error was cleared at the start of the try, so a stale message from an
                    // earlier ping cannot survive a successful one.
                    Status.Error = errorModel.Message;
                }

                // update state
                Status.Accessible = errorModel == null || errorModel.Result == 1;

                // Accessible is true when no ErrorModel came back, or when one came back with
                // Result 1; for example Result 0 with Message "x" gives Accessible false and Error
                // "x".
                Messager.LogTrace("[MESSAGING]", $"[{frame}] Ping {endPoint} result: Accessible={Status.Accessible}");
            }
            catch (TaskCanceledException)
            {
                // Cancellation marks the feature inaccessible but leaves Error as cleared above,
                // then rethrows so the caller sees the cancellation.
                Status.Accessible = false;
                Messager.LogTrace("[MESSAGING]", $"[{frame}] Ping {endPoint} cancelled");
                // Rethrown, so Status is not returned here, though the finally block still resets
                // Loading.
                throw;
            }
            catch (SvRequestCancelledException ex)
            {
                // This cancellation type carries a message, which is kept in Error before
                // rethrowing, unlike the TaskCanceledException case.
                Status.Error = ex.Message;
                Status.Accessible = false;
                Messager.LogTrace("[MESSAGING]", $"[{frame}] Ping {endPoint} cancelled: SvRequestCancelledException");
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure, including the unsupported-endpoint exception thrown above,
                // ends here and is not rethrown; the method returns Status.
                Status.Error = ex.Message;
                Status.Accessible = false;
                Messager.LogDebug("[MESSAGING]", $"[{frame}] Ping {endPoint} error: {ex.Message}");
            }
            finally
            {
                // Runs on every path, including the rethrowing catches, so Loading is never left
                // set after a ping.
                Status.Loading = false;
            }

            // The returned object is the shared Status property, not a copy.
            return Status;
        }

        #endregion

        #region IMessagingDataProvider implementation

        /// <summary>
        /// Downloads messages for one chat in a time window. The first parameter is used only in
        /// the log line; the endpoint comes from the registry, not from it.
        /// </summary>
        public async Task<IList<Message>> DownloadMessages(string s, DownloadMessagesParameters e, CancellationToken token)
        {
            // Frame number shared by the registry load, the request and the log lines of this
            // call.
            var frame = AppConfiguration.Config.GetFrameNumber();

            //ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            // May be null; every branch below checks it before use and falls to
            // NotSupportedException when null.
            var endPoint = _registryService.MessagingEndPoint.Value;

            //reporting
            Messager.LogTrace("[MESSAGING]", $"[{frame}] DownloadMessages: ChatID={e.ChatID}; From={e.From}; To={e.To}; Count={e.MaxCount}; ServerID={s}");

            //for versions <= 2.0.1 without an end date

            //make request
            if (endPoint != null && endPoint.VersionNumber <= "2.0.1" && e.To == null)
            {
                try
                {
                    // Single UTC timestamp reused for both "to" and "sync", so the two values are
                    // consistent; with now 12:00Z, "to" is 12:10Z and "sync" is 12:00Z.
                    var now = DateTime.UtcNow;

                    // A null From is sent as an empty "from" value; otherwise it is converted to
                    // UTC and written in the round-trip "O" format, as are all the other
                    // timestamps.
                    var result = await _authenticator.Request(
                        (beginRequest, pair) => _primaryWebClient.GetJson<List<Message>>(
                            _registry.GetMessagesLong(WebClient.WebClient.FormUrlEncodedString(new Dictionary<string, string>
                            {
                                { "chatid", e.ChatID },
                                { "from", e.From == null ? "" : e.From.Value.ToUniversalTime().ToString("O") },
                                { "to", now.AddMinutes(10).ToString("O")},
                                { "sync",now.ToString("O")},
                                { "count", e.MaxCount.ToString()}
                            }), endPoint.Url), beginRequest, pair, frame, token));

                    // Count is read with a null-conditional, so a null response is logged with an
                    // empty count and returned as null.
                    Messager.LogTrace("[MESSAGING]",
                        $"[{frame}] DownloadMessages result: {result?.Count} messages; ServerID={endPoint}");


                    return result;

                }
                catch (Exception ex)
                {
                    // Logs the failure with the requested start time and its millisecond part
                    // before passing the exception on to the caller.
                    Messager.LogTrace("[MESSAGING]", $"[{frame}] Download ERROR {ex.Message} FROM {e.From},{e.From?.Millisecond} TO null");

                    throw ex;
                }

            }
            else if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // As in the branch above, "sync" is the current UTC time, and "to" defaults to ten
                // minutes ahead when the caller gave no end date.
                var now = DateTime.UtcNow;

                // An explicit To is converted to UTC before formatting, so local and UTC inputs
                // describe the same instant on the wire.
                var result = await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.GetJson<List<Message>>(
                        _registry.GetMessages(WebClient.WebClient.FormUrlEncodedString(new Dictionary<string, string>
                        {
                            { "chatid", e.ChatID },
                            { "from", e.From == null ? "" : e.From.Value.ToUniversalTime().ToString("O") },
                            { "to", (e.To == null ? now.AddMinutes(10) :e.To.Value.ToUniversalTime()).ToString("O")},
                            { "sync",now.ToString("O")},
                            { "count", e.MaxCount.ToString()}
                        }), endPoint.Url), beginRequest, pair, frame, token));

                // A null response is logged and returned without error, as in the first branch.
                Messager.LogTrace("[MESSAGING]",
                    $"[{frame}] DownloadMessages result: {result?.Count} messages; ServerID={endPoint}");


                return result;
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] DownloadMessages is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        /// <summary>
        /// Fetches the chat list from the endpoint and stamps every returned chat with the caller's
        /// serverId.
        /// </summary>
        public async Task<IList<Chat>> DownloadChats(string serverId, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();

            //ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            // Read after EnsureLoaded so the registry has been loaded for this frame.
            var endPoint = _registryService.MessagingEndPoint.Value;

            //reporting
            Messager.LogTrace("[MESSAGING]", $"[{frame}] DownloadChats: ServerID={endPoint}");

            //make request
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.GetJson<List<Chat>>(
                        _registry.GetChats(endPoint.Url), beginRequest, pair, frame, token));
                // Unlike DownloadMessages, Count is read directly here, not null-conditionally.
                Messager.LogTrace("[MESSAGING]",
                    $"[{frame}] DownloadChats result: {result.Count} chats; ServerID={endPoint}");

                //put back the serverId
                foreach (var chat in result)
                {
                    // Overwrites whatever ServerId the response carried, so every chat records the
                    // server identifier the caller passed in.
                    chat.ServerId = serverId;
                }

                return result;
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] DownloadChats is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        /// <summary>
        /// Lists users of one chat; the first parameter is not used, and only chatId and the
        /// registry endpoint shape the request.
        /// </summary>
        public async Task<IList<User>> DownloadUsers(string s, string chatId, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();

            //ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.MessagingEndPoint.Value;

            //reporting
            Messager.LogTrace("[MESSAGING]", $"[{frame}] DownloadUsers: ChatID={chatId}; ServerID={endPoint}");

            //make request
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // The chat id goes into the URL through the registry builder; there is no request
                // body.
                var result = await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.GetJson<List<User>>(
                        _registry.GetUsers(chatId, endPoint.Url), beginRequest, pair, frame, token));

                Messager.LogTrace("[MESSAGING]",
                    $"[{frame}] DownloadUsers result: {result.Count} users; ServerID={endPoint}");

                return result;
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] DownloadUsers is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        /// <summary>
        /// Posts the chat to the add-or-update URL and returns the chat the server sends back,
        /// which may differ from the input.
        /// </summary>
        public async Task<Chat> CreateChat(Chat chat, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();

            //ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.MessagingEndPoint.Value;

            //reporting
            Messager.LogTrace("[MESSAGING]", $"[{frame}] CreateChat: ChatID={chat.ChatId}; ServerID={chat.ServerId}");

            //make request
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // CreateChat and ModifyChat post to the same AddOrUpdateChat URL with the chat as
                // the JSON body; the two differ only in their log text.
                var result = await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.PostJson<Chat>(
                        _registry.AddOrUpdateChat(endPoint.Url), beginRequest, pair, chat, frame, token));
                // The result is read null-conditionally, so a null response is logged and returned
                // as null.
                Messager.LogTrace("[MESSAGING]",
                    $"[{frame}] CreateChat: OK, ChatId={result?.ChatId}");

                return result;
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] CreateChat is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        /// <summary>
        /// Same request as CreateChat, sending the full chat object to the add-or-update URL and
        /// returning the server's copy.
        /// </summary>
        public async Task<Chat> ModifyChat(Chat chat, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();

            //ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.MessagingEndPoint.Value;

            //reporting
            Messager.LogTrace("[ModifyChat]", $"[{frame}] ModifyChat: ChatID={chat.ChatId}; ServerID={chat.ServerId}");

            //make request
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // The server decides between create and update from the posted chat; this method
                // adds nothing to tell them apart.
                var result = await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.PostJson<Chat>(
                        _registry.AddOrUpdateChat(endPoint.Url), beginRequest, pair, chat, frame, token));
                Messager.LogTrace("[MESSAGING]",
                    $"[{frame}] ModifyChat: OK, ChatId={result?.ChatId}");

                return result;
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] ModifyChat is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        /// <summary>
        /// Leaves a chat by posting an empty string body to the chat-specific quit URL; nothing is
        /// returned.
        /// </summary>
        public async Task QuitChat(Chat chat, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();

            //ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.MessagingEndPoint.Value;

            //reporting
            Messager.LogTrace("[MESSAGING]", $"[{frame}] QuitChat: ChatID={chat.ChatId}; ServerID={chat.ServerId}");

            //make request
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // Only ChatId and the endpoint Url are used to build the URL; no other chat field
                // is sent.
                await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.PostJson(
                        _registry.QuitChat(chat.ChatId, endPoint.Url), beginRequest, pair, string.Empty, frame, token));
                Messager.LogTrace("[MESSAGING]", $"[{frame}] QuitChat: OK");
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] QuitChat is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        /// <summary>
        /// Clears a chat by posting an empty string body to the chat-specific clear URL, built from
        /// ChatId and the endpoint Url.
        /// </summary>
        public async Task ClearChat(Chat chat, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();

            //ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.MessagingEndPoint.Value;

            //reporting
            Messager.LogTrace("[MESSAGING]", $"[{frame}] ClearChat: ChatID={chat.ChatId}; ServerID={chat.ServerId}");

            //make request
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // Awaited so server or authentication failures reach the caller before the OK line
                // is logged.
                await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.PostJson(
                        _registry.ClearChat(chat.ChatId, endPoint.Url), beginRequest, pair, string.Empty, frame, token));
                Messager.LogTrace("[MESSAGING]", $"[{frame}] ClearChat: OK");
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] ClearChat is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        /// <summary>
        /// Fetches a message's attached data through GetFile and returns the string that call
        /// yields, which is also written to the log.
        /// </summary>
        public async Task<string> Download(Message message, IProgress<double> progress, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();

            //ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.MessagingEndPoint.Value;

            //reporting
            Messager.LogTrace("[MESSAGING]", $"[{frame}] Download: UID={message.UID}; ServerID={endPoint}");

            //only for <= MaxSupportedVersion
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                //same urls
                var result = await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.GetFile(
                        _registry.GetMessageData(message.MessageID.ToString(), endPoint.Url), beginRequest, pair,
                        message.Type, progress, frame, token));
                Messager.LogTrace("[MESSAGING]",
                    $"[{frame}] Download result: {result}; UID={message.UID}; ServerID={endPoint}");

                return result;
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] Download is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        /// <summary>
        /// Sends a message: a message without a data file is posted as JSON, and one with a data
        /// file goes through the web client's Upload.
        /// </summary>
        public async Task Upload(Message message, string attachment, IProgress<double> progress, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();

            //ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.MessagingEndPoint.Value;

            //reporting
            Messager.LogTrace("[MESSAGING]", $"[{frame}] Upload: UID={message.UID}; ServerID={endPoint}");

            //for versions <= MaxSupportedVersion
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                //no attachement entity to upload
                if (string.IsNullOrEmpty(message.DataFile))
                {
                    //progress
                    progress?.PostReport(0.6);

                    //only push message
                    await _authenticator.Request(
                        (beginRequest, pair) => _primaryWebClient.PostJson(
                            _registry.SendMessage(endPoint.Url), beginRequest, pair, message, frame, token));
                }
                else
                {
                    //push file with message as base64
                    await _authenticator.Request(
                        (beginRequest, pair) => _primaryWebClient.Upload(
                            _registry.UploadMessage(endPoint.Url), beginRequest, pair, message, message.DataFile, message.TotalBytes, progress, frame, token));
                }

                //reporting
                Messager.LogTrace("[MESSAGING]",
                    $"[{frame}] Upload success: UID={message.UID}; ServerID={endPoint}");
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] Upload is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        /// <summary>
        /// Registers a subscription by posting the parameters and returns the string the server
        /// answers with.
        /// </summary>
        public async Task<string> Subscribe(SubscribeParameters parameters, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();

            //ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.MessagingEndPoint.Value;

            //reporting
            Messager.LogTrace("[MESSAGING]", $"[{frame}] Subscribe: ServerID={parameters.ServerId}");

            //for versions <= MaxSupportedVersion
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // The whole parameters object is the JSON body; the result is returned as
                // received, including null.
                var result = await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.PostJson<string>(
                        _registry.Subscribe(endPoint.Url), beginRequest, pair, parameters, frame, token));

                Messager.LogTrace("[MESSAGING]",
                    $"[{frame}] Subscribe Result: {result}");

                return result;
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] Subscribe is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        /// <summary>
        /// Removes a subscription with an HTTP DELETE on a URL built from the subscription id.
        /// </summary>
        public async Task Unsubscribe(string subscriptionId, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();

            //Ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.MessagingEndPoint.Value;

            //Reporting
            Messager.LogTrace("[MESSAGING]", $"[{frame}] Unsubscribe: SubscriptionId={subscriptionId}");

            //For versions <= MaxSupportedVersion
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // Nothing is returned; success is assumed once the awaited request completes
                // without throwing.
                await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.Delete(
                        _registry.Unsubscribe(subscriptionId, endPoint.Url), beginRequest, pair, frame, token));

                Messager.LogTrace("[MESSAGING]", $"[{frame}] Unsubscribe: OK");
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] Unsubscribe is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        /// <summary>
        /// Polls a subscription and reduces the server's nullable boolean answer to a plain bool.
        /// </summary>
        public async Task<Boolean> Poll(string subscriptionId, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();

            //ensure the messaging endpoint is known ok
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.MessagingEndPoint.Value;

            //reporting
            Messager.LogTrace("[MESSAGING]", $"[{frame}] Poll: SubscriptionId={subscriptionId}");

            //for versions <= MaxSupportedVersion
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // The response is read as a nullable bool, so an empty or null body deserializes
                // to null instead of failing.
                var result = await _authenticator.Request(
                    (beginRequest, pair) => _primaryWebClient.GetJson<Boolean?>(
                        _registry.Poll(subscriptionId, endPoint.Url), beginRequest, pair, frame, token));

                Messager.LogTrace("[MESSAGING]",
                    $"[{frame}] Poll: {(result == true ? "OK" : "NOK")}");

                // Only an explicit true counts; both false and null give false, matching the "NOK"
                // log line.
                return result == true;
            }
            else
            {
                //log
                Messager.LogWarn("[MESSAGING]", $"[{frame}] Poll is not supported {endPoint}");

                //not supported
                throw new NotSupportedException("Messaging");
            }
        }

        #endregion

    }
}
