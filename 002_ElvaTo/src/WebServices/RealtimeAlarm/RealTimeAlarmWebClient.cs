/*
 * Wraps the realtime alarm web service: creating, updating, polling and deleting subscriptions;
 * acknowledging, masking and flagging alarms; reading alarm list configuration; and pinging. Each
 * call first awaits the registry service's EnsureLoaded, then reads RealtimeAlarmEndPoint, and
 * goes on only when an endpoint exists and its VersionNumber is at or below MaxSupportedVersion.
 * The request runs inside the authenticator's Request. Its lambda receives two values that are
 * passed through to the web client, along with a URL the alarm registry builds from the endpoint's
 * Url. When the check fails, every operation except IsSupported and Ping throws
 * NotSupportedException; those two report failure as a value.
 */
using ElvaTo.Authenticator;
using ElvaTo.Core;
using ElvaTo.Core.RegistryService;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebClient;
using ElvaTo.WebClient.Const;
using ElvaTo.WebClient.Models;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Net.Shared.Helpers.Messager;
using Result = ElvaTo.WebClient.Models.Result;

namespace ElvaTo.WebServices.RealtimeAlarm
{
    public class RealTimeAlarmWebClient : IRealTimeAlarmWebClient, IPingableService
    {
        /// <summary>
        /// Highest service version this client accepts. An endpoint reporting a greater
        /// VersionNumber is treated as unsupported by every method below.
        /// </summary>
        public const string MaxSupportedVersion = "2.0";
        private readonly IWebClient _webClient;
        /// <summary>
        /// Created per client instance; turns the endpoint's base Url into each operation's
        /// address.
        /// </summary>
        private readonly RealTimeAlarmRegistry _registry;
        private readonly IRegistryService _registryService;
        private readonly IAuthenticator _authenticator;

        /// <summary>
        /// A single status object lives for the client's lifetime. Ping changes it in place and
        /// returns the same instance, so anyone holding it sees later pings.
        /// </summary>
        public FeatureStatus Status { get; }

        public RealTimeAlarmWebClient(IAuthenticator authenticator, IRegistryService registryService)
        {
            Status = new FeatureStatus(ServerHealthManager.Features.Alarming, false);

            // The web client is built here rather than injected, so only the authenticator and the
            // registry service come from the caller.
            _webClient = new WebClient.WebClient();
            _registry = new RealTimeAlarmRegistry();
            _authenticator = authenticator;
            _registryService = registryService;
        }

        /// <summary>
        /// Answers whether the alarm service can be used. It returns true only when the registry
        /// loads, an endpoint is present and its version is within MaxSupportedVersion.
        /// </summary>
        public async Task<bool> IsSupported(CancellationToken token)
        {
            try
            {
                // Passes frame 0 instead of a new frame number. Any exception, cancellation
                // included, lands in the catch and yields false.
                await _registryService.EnsureLoaded(token, 0);
                var endpoint = _registryService.RealtimeAlarmEndPoint.Value;
                return endpoint != null && endpoint.VersionNumber <= MaxSupportedVersion;
            }
            catch { return false; }
        }

        /// <summary>
        /// Creates a subscription for the given filter and returns the string the service answers
        /// with, which the trace logs as the subscription ID.
        /// </summary>
        public async Task<string> Subscribe(AlarmRequestParameters filter, CancellationToken token)
        {
            // A new frame number per call tags this call's log lines and its request together;
            // each operation below repeats this pattern.
            var frame = AppConfiguration.Config.GetFrameNumber();
            // Awaited before the endpoint is read, so the lookup runs against the loaded registry.
            await _registryService.EnsureLoaded(token, frame);

            var endPoint = _registryService.RealtimeAlarmEndPoint.Value;
            LogTrace(Log.Alarming, $"[{frame}] Subscribe: Filter={filter}; EndPoint={endPoint}");

            // Example: an endpoint whose VersionNumber is 2.0 passes. One above it, or a null
            // endpoint, falls through to the warning and NotSupportedException.
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // The payload object has a single member, filter, which wraps the parameters.
                var result = await _authenticator.Request(
                    (b, pair) => _webClient.PostJson<string>(_registry.AlarmSubscribe(endPoint.Url), b, pair, new { filter }, frame, token));

                LogTrace(Log.Alarming, $"[{frame}] Subscribe result: ID={result}; EndPoint={endPoint}");
                return result;
            }
            LogWarn(Log.Alarming, $"[{frame}] Subscribe is not supported {endPoint}");
            // nameof resolves to the last segment of the enclosing namespace, so the exception
            // message is the text RealtimeAlarm.
            throw new NotSupportedException(nameof(RealtimeAlarm));
        }

        /// <summary>
        /// Deletes the subscription and reports true only when the returned Result carries
        /// ResultCode.S_Ok.
        /// </summary>
        public async Task<bool> Unsubscribe(string subscriptionId, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);

            var endPoint = _registryService.RealtimeAlarmEndPoint.Value;
            LogTrace(Log.Alarming, $"[{frame}] UnSubscribe: ID={subscriptionId}; Endpoint={endPoint}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request(
                    (b, pair) => _webClient.Delete<Result>(_registry.AlarmUnSubscribe(subscriptionId, endPoint.Url), b, pair, frame, token));

                LogTrace(Log.Alarming, $"[{frame}] UnSubscribe result: Code={result.Code}; Description={result.Description}; Endpoint={endPoint}");
                return result.Code == ResultCode.S_Ok;
            }
            LogWarn(Log.Alarming, $"[{frame}] Unsubscribe is not supported {endPoint}");
            throw new NotSupportedException(nameof(RealtimeAlarm));
        }

        /// <summary>
        /// Fetches the alarms queued for a subscription and hands back the deserialized result
        /// unchanged, with no null check.
        /// </summary>
        public async Task<AlarmPollSubscriptionResult> PollAlarms(string subscriptionId, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);

            var endPoint = _registryService.RealtimeAlarmEndPoint.Value;
            LogTrace(Log.Alarming, $"[{frame}] PollAlarms: ID={subscriptionId}; Endpoint={endPoint}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request(
                    (b, pair) => _webClient.GetJson<AlarmPollSubscriptionResult>(_registry.AlarmsGet(subscriptionId, endPoint.Url), b, pair, frame, token));

                // The count is null-safe: a null result or null Values logs as 0, and three alarms
                // log as 3.
                LogTrace(Log.Alarming, $"[{frame}] PollAlarms result: Alarms count={result?.Values?.Length ?? 0}; Endpoint={endPoint}");

                return result;
            }
            LogWarn(Log.Alarming, $"[{frame}] PollAlarms is not supported {endPoint}");
            throw new NotSupportedException(nameof(RealtimeAlarm));
        }

        /// <summary>
        /// Acknowledges the listed alarms in one POST whose payload wraps the array under the
        /// member alarms.
        /// </summary>
        public async Task<bool> Ack(string[] alarms, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);

            var endPoint = _registryService.RealtimeAlarmEndPoint.Value;
            // A null array is logged as empty, but the request below still sends alarms as given.
            LogTrace(Log.Alarming, $"[{frame}] Ack: Alarms={string.Join(",", alarms ?? new string[0])}; Endpoint={endPoint}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request((b, pair) => _webClient.PostJson<Result[]>(
                    _registry.AlarmAck(endPoint.Url), b, pair, new { alarms }, frame, token));

                // The service answers with an array of Result, and only the first entry decides
                // the return value. For ids a and b, a reply of S_Ok followed by a failure still
                // returns true.
                return result[0].Code == ResultCode.S_Ok;
            }
            LogWarn(Log.Alarming, $"[{frame}] Ack is not supported {endPoint}");
            throw new NotSupportedException(nameof(RealtimeAlarm));
        }

        /// <summary>
        /// Masks the listed alarms. Logging, payload and the first-entry result check match Ack;
        /// only the registry URL differs.
        /// </summary>
        public async Task<bool> Mask(string[] alarms, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);

            var endPoint = _registryService.RealtimeAlarmEndPoint.Value;
            LogTrace(Log.Alarming, $"[{frame}] Mask: Alarms={string.Join(",", alarms ?? new string[0])}; Endpoint={endPoint}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request((b, pair) => _webClient.PostJson<Result[]>(
                    _registry.AlarmMask(endPoint.Url), b, pair, new { alarms }, frame, token));

                return result[0].Code == ResultCode.S_Ok;
            }
            LogWarn(Log.Alarming, $"[{frame}] Mask is not supported {endPoint}");
            throw new NotSupportedException(nameof(RealtimeAlarm));
        }

        /// <summary>
        /// Reverses Mask through the AlarmUnmask URL, with the same payload and result handling as
        /// Ack.
        /// </summary>
        public async Task<bool> Unmask(string[] alarms, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);

            var endPoint = _registryService.RealtimeAlarmEndPoint.Value;
            LogTrace(Log.Alarming, $"[{frame}] Unmask: Alarms={string.Join(",", alarms ?? new string[0])}; Endpoint={endPoint}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request((b, pair) => _webClient.PostJson<Result[]>(
                    _registry.AlarmUnmask(endPoint.Url), b, pair, new { alarms }, frame, token));

                return result[0].Code == ResultCode.S_Ok;
            }
            LogWarn(Log.Alarming, $"[{frame}] Unmask is not supported {endPoint}");
            throw new NotSupportedException(nameof(RealtimeAlarm));
        }

        /// <summary>
        /// Flags alarms through the SetTakenIntoAccount URL, with the same payload and first-entry
        /// result check as Ack.
        /// </summary>
        public async Task<bool> SetTakenIntoAccount(string[] alarms, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);

            var endPoint = _registryService.RealtimeAlarmEndPoint.Value;
            LogTrace(Log.Alarming, $"[{frame}] SetTakenIntoAccount: Alarms={string.Join(",", alarms ?? new string[0])}; Endpoint={endPoint}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request((b, pair) => _webClient.PostJson<Result[]>(
                    _registry.SetTakenIntoAccount(endPoint.Url), b, pair, new { alarms }, frame, token));

                return result[0].Code == ResultCode.S_Ok;
            }
            LogWarn(Log.Alarming, $"[{frame}] SetTakenIntoAccount is not supported {endPoint}");
            throw new NotSupportedException(nameof(RealtimeAlarm));
        }

        /// <summary>
        /// Clears that flag through the ResetTakenIntoAccount URL; otherwise identical to
        /// SetTakenIntoAccount.
        /// </summary>
        public async Task<bool> ResetTakenIntoAccount(string[] alarms, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);

            var endPoint = _registryService.RealtimeAlarmEndPoint.Value;
            LogTrace(Log.Alarming, $"[{frame}] ResetTakenIntoAccount: Alarms={string.Join(",", alarms ?? new string[0])}; Endpoint={endPoint}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request((b, pair) => _webClient.PostJson<Result[]>(
                    _registry.ResetTakenIntoAccount(endPoint.Url), b, pair, new { alarms }, frame, token));

                return result[0].Code == ResultCode.S_Ok;
            }
            LogWarn(Log.Alarming, $"[{frame}] ResetTakenIntoAccount is not supported {endPoint}");
            throw new NotSupportedException(nameof(RealtimeAlarm));
        }

        /// <summary>
        /// Replaces the filter of an existing subscription with a PUT and returns the service's
        /// string answer, which is logged as the resulting ID.
        /// </summary>
        public async Task<string> UpdateSubscription(string subscriptionId, AlarmRequestParameters filter, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);

            var endPoint = _registryService.RealtimeAlarmEndPoint.Value;
            LogTrace(Log.Alarming, $"[{frame}] UpdateSubscription: ID={subscriptionId}; Filter={filter}; Endpoint={endPoint}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request(
                    (b, pair) => _webClient.PutJson<string>(_registry.AlarmUpdateSubscription(subscriptionId, endPoint.Url), b, pair, new { filter }, frame, token));

                LogTrace(Log.Alarming, $"[{frame}] UpdateSubscription result: ID={result}; Endpoint={endPoint}");
                return result;
            }
            LogWarn(Log.Alarming, $"[{frame}] UpdateSubscription is not supported {endPoint}");
            throw new NotSupportedException(nameof(RealtimeAlarm));
        }

        /// <summary>
        /// Reads the configuration resource and keeps only DefaultAlarmList.
        /// GetNotificationAlarmListConfiguration fetches the same resource for the other list, so
        /// asking for both costs two requests.
        /// </summary>
        public async Task<AlarmListConfiguration> GetDefaultAlarmListConfiguration(CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);

            var endPoint = _registryService.RealtimeAlarmEndPoint.Value;
            LogTrace(Log.Alarming, $"[{frame}] GetDefaultAlarmListConfiguration: Endpoint={endPoint}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request(
                    (b, pair) => _webClient.GetJson<AlarmConfigurationResult>(_registry.AlarmConfiguration(endPoint.Url), b, pair, frame, token));

                LogTrace(Log.Alarming, $"[{frame}] GetDefaultAlarmListConfiguration result: Not null={result?.DefaultAlarmList != null}; Endpoint={endPoint}");

                // A null response and a response without this list both return null.
                return result?.DefaultAlarmList;
            }
            LogWarn(Log.Alarming, $"[{frame}] GetDefaultAlarmListConfiguration is not supported {endPoint}");
            throw new NotSupportedException(nameof(RealtimeAlarm));
        }

        /// <summary>
        /// Sends the same request as GetDefaultAlarmListConfiguration but returns
        /// AlarmNotification.
        /// </summary>
        public async Task<AlarmListConfiguration> GetNotificationAlarmListConfiguration(CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);

            var endPoint = _registryService.RealtimeAlarmEndPoint.Value;
            LogTrace(Log.Alarming, $"[{frame}] GetNotificationAlarmListConfiguration: Endpoint={endPoint}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request(
                    (b, pair) => _webClient.GetJson<AlarmConfigurationResult>(_registry.AlarmConfiguration(endPoint.Url), b, pair, frame, token));

                // Push state is logged through UsePush; a missing link anywhere in the chain logs
                // as false.
                LogTrace(Log.Alarming, $"[{frame}] GetNotificationAlarmListConfiguration result: Not null={result?.AlarmNotification != null}; Push enabled={result?.AlarmNotification?.PushConfiguration?.UsePush == true} Endpoint={endPoint}");

                return result?.AlarmNotification;
            }
            LogWarn(Log.Alarming, $"[{frame}] GetNotificationAlarmListConfiguration is not supported {endPoint}");
            throw new NotSupportedException(nameof(RealtimeAlarm));
        }

        /// <summary>
        /// Refreshes the shared Status and returns it. Failures never escape this method; they set
        /// Accessible to false.
        /// </summary>
        public async Task<FeatureStatus> Ping(CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            // Declared outside the try so the catch can name the endpoint. It logs as empty when
            // the failure happened before the lookup.
            ServiceEndpoint endPoint = null;
            try
            {
                // Error is cleared at the start, and nothing later in this method sets it again,
                // the catch included.
                Status.Error = null;
                await _registryService.EnsureLoaded(token, frame);

                endPoint = _registryService.RealtimeAlarmEndPoint.Value;
                // A missing or too-new endpoint becomes an exception, so it reaches the same catch
                // as request failures and marks the feature inaccessible.
                if (endPoint == null || endPoint.VersionNumber > MaxSupportedVersion)
                { throw new Exception(AppResources.ExceptionServiceNotSupported); }

                LogTrace(Log.Alarming, $"[{frame}] Pinging {endPoint}...");
                var result = await _authenticator.Request(
                    (b, pair) => _webClient.GetJson<Result>(_registry.PingRealTimeAlarm(endPoint.Url), b, pair, frame, token));

                // Accessible is true only for a Result with S_Ok; any other code sets it to false
                // without an exception.
                Status.Accessible = result.Code == ResultCode.S_Ok;
                LogTrace(Log.Alarming, $"[{frame}] Ping {endPoint} result: Accessible={Status.Accessible}");
            }
            catch (Exception e)
            {
                Status.Accessible = false;
                LogDebug(Log.Alarming, $"[{frame}] Ping {endPoint} error: {e.Message}");
            }
            finally { Status.Loading = false; }
            // Returns the instance the Status property exposes; the finally has cleared Loading on
            // both the success and the failure path.
            return Status;
        }
    }
}
