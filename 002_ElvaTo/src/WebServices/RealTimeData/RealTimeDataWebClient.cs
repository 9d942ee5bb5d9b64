/*
 * Client for the real-time data web service: it writes, reads and browses variables, manages
 * subscriptions and polls them, and fetches variable configuration. Each operation first awaits
 * the registry service's EnsureLoaded, then reads the real-time data endpoint, and goes on only
 * when that endpoint exists and its version is within MaxSupportedVersion. RealTimeDataRegistry
 * builds the request URL from the endpoint, and the web client performs the call inside a delegate
 * handed to the authenticator. PollVariables and UnSubscribe take the subscriptionId that
 * Subscribe returns. Ping and IsSupported check availability, and Ping records its outcome on the
 * shared Status.
 */
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Authenticator;
using ElvaTo.Core;
using ElvaTo.Core.Const;
using ElvaTo.Core.RegistryService;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Exceptions;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebClient;
using ElvaTo.WebClient.Const;
using ElvaTo.WebClient.Models;
using ElvaTo.WebServices.RealTimeData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.WebServices.RealTimeData
{
    public class RealTimeDataWebClient : IRealTimeDataWebClient, IPingableService
    {
        /// <summary>
        /// Version ceiling for the endpoint. Every operation and Ping proceed only when the
        /// registry's endpoint exists and its VersionNumber compares &lt;= this value; otherwise
        /// they throw or report the service as unavailable.
        /// </summary>
        public const string MaxSupportedVersion = "2.0";

        private readonly IWebClient _webClient;
        /// <summary>
        /// Turns endPoint.Url plus per-call arguments into request URLs. The endpoint is read again
        /// on every call, so this one instance serves whatever endpoint the registry service
        /// currently reports.
        /// </summary>
        private readonly RealTimeDataRegistry _registry;
        private readonly IRegistryService _registryService;
        private readonly IAuthenticator _authenticator;
        
        /// <summary>
        /// Created once here and reused. Ping resets and mutates this object and returns it, so
        /// every caller holding it sees the latest ping outcome.
        /// </summary>
        public FeatureStatus Status { get; }

        public RealTimeDataWebClient(IAuthenticator authenticator, IRegistryService registryService)
        {
            Status = new FeatureStatus(ServerHealthManager.Features.RealTimeData, false);
            // The web client and URL registry are built here rather than passed in, so each
            // RealTimeDataWebClient owns its own pair.
            _webClient = new WebClient.WebClient();
            _registry = new RealTimeDataRegistry();
            _authenticator = authenticator;
            _registryService = registryService;
        }

        /// <summary>
        /// Passes frame 0 to EnsureLoaded. Any exception from loading the registry or reading the
        /// endpoint is swallowed and reported as false, so this check never throws.
        /// </summary>
        public async Task<bool> IsSupported(CancellationToken token)
        {
            try
            {
                await _registryService.EnsureLoaded(token, 0);
                var endPoint = _registryService.RealtimeDataEndPoint.Value;
                return endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the specified collection of variables to the default website. The variable must be writable.
        /// </summary>
        /// <param name="variables">The collection of fully qualified variable names to be written.</param>
        /// <param name="values">The values to be set on the variables at the same index as the appropriate variable.</param>
        /// <param name="token">The cancellation token to interrupt this operation</param>
        public async Task WriteVariables(string[] variables, object[] values, CancellationToken token)
        {
            // The frame number tags every log line of this call and is also handed to EnsureLoaded
            // and the web client, so one operation's traces can be matched. EnsureLoaded must
            // complete before RealtimeDataEndPoint is read.
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.RealtimeDataEndPoint.Value;
            
            // A null variables array is logged as an empty list. This log line is written before
            // the support check.
            Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] WriteVariables: Variables={string.Join(",", variables ?? new string[0])}; Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // The call is wrapped in a delegate so _authenticator.Request can supply its two
                // arguments to the web client. The body is an anonymous object with members named
                // variables and values, paired by index.
                var reply =
                    await _authenticator.Request<Result[]>(
                        (b, d) =>
                            _webClient.PostJson<Result[]>(_registry.VariableWrite(endPoint.Url), b, d, new { variables, values }, frame, token));

                // Only the first Result is checked. An empty array counts as success, and a
                // failure code on a later entry is not reported. The thrown error carries the
                // server code, but its message is a fixed resource text rather than the server
                // description.
                if (reply.Length > 0 && reply[0].Code != ResultCode.S_Ok)
                {
                    var error = reply[0];
                    Messager.LogDebug("[REALTIMEDATA]", $"[{frame}] WriteVariables error: Code={error.Code}; Description={error.Description}");
                    throw new BrareTec(new ErrorModel() { Message = AppResources.ExceptionWriteVariables, Code = error.Code });
                }
                Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] WriteVariables result: OK");
            }
            else
            {
                // A missing endpoint or a version above MaxSupportedVersion ends here with
                // NotSupportedException. Each operation below repeats this branch.
                Messager.LogWarn("[REALTIMEDATA]", $"[{frame}] WriteVariables is not supported {endPoint}");
                throw new NotSupportedException("RealtimeData");
            }
        }

        /// <summary>
        /// Reads the specified collection of Property values for the supplied variables.
        /// </summary>
        /// <param name="variables">The variables whose values must be read.</param>
        /// <param name="token">The cancellation token to interrupt this operation</param>
        /// <returns>The values read, keyed by variable name.</returns>
        public async Task<Dictionary<string, VariableValue>> ReadVariableValues(List<string> variables, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.RealtimeDataEndPoint.Value;
            
            Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] ReadVariableValues: Variables={string.Join(",", variables)}; Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // The query string lists each variable as Variables=<escaped name>, then every
                // VariableProperty value as Properties=<name> in ascending numeric order, all
                // joined by &. For example, variables ["A.B", "C#D"] give
                // Variables=A.B&Variables=C%23D, followed by one Properties entry per enum member.
                var result = await _authenticator.Request(
                        (b, d) =>
                            _webClient
                                .GetJson<Dictionary<string, VariableValue>>(
                                    _registry.VariableRead(
                                        string.Join("&",
                                            variables.Select(v => "Variables=" + Uri.EscapeDataString(v))
                                                .Concat(Enum.GetValues(typeof(VariableProperty))
                                                    .OfType<VariableProperty>()
                                                    .OrderBy(x => (int)x)
                                                    .Select(v => "Properties=" + v.ToString()))),
                                        endPoint.Url
                                    ),
                                    b, d, frame, token
                            )
                        );
                Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] ReadVariableValues result");
                return result;
            }
            else
            {
                Messager.LogWarn("[REALTIMEDATA]", $"[{frame}] ReadVariableValues is not supported {endPoint}");
                throw new NotSupportedException("RealtimeData");
            }
        }

        /// <summary>
        /// Reads the specified collection of Property values for the supplied variables.
        /// </summary>
        /// <param name="variables">The variables whose values must be read.</param>
        /// <param name="token">The cancellation token to interrupt this operation</param>
        /// <returns>The values read, keyed by variable name.</returns>
        public async Task<Dictionary<string, VariableValue>> ReadVariables(List<string> variables, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.RealtimeDataEndPoint.Value;
            
            Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] ReadVariables: Variables={string.Join(",", variables ?? Enumerable.Empty<string>())}; Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var result = await _authenticator.Request(
                        (b, d) =>
                            _webClient
                                .GetJson<Dictionary<string, VariableValue>>(
                                    _registry.VariableRead(
                                        string.Join("&",
                                            variables.Select(v => "Variables=" + Uri.EscapeDataString(v))
                                                .Concat(Enum.GetValues(typeof(VariableProperty))
                                                    .OfType<VariableProperty>()
                                                    .OrderBy(x => (int)x)
                                                    .Select(v => "Properties=" + v.ToString()))),
                                        endPoint.Url
                                    ),
                                    b, d, frame, token
                            )
                        );
                Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] ReadVariables result");
                return result;
            }
            else
            {
                Messager.LogWarn("[REALTIMEDATA]", $"[{frame}] ReadVariables is not supported {endPoint}");
                throw new NotSupportedException("RealtimeData");
            }
        }

        /// <summary>
        /// Browses the branches available at the default website.
        /// </summary>
        /// <param name="branch">The branch to browse; null or empty string to browse the root.</param>
        /// <param name="parameters">The additional parameters passed.</param>
        /// <param name="token">The cancellation token to interrupt this operation</param>
        /// <returns>The result of the branch exploration.</returns>
        public async Task<BrowsingResult> BrowseVariables(string branch, string[] parameters, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.RealtimeDataEndPoint.Value;

            // result starts as an empty BrowsingResult but is replaced by the first reply. The
            // first page's list therefore becomes the one that every later page is appended to.
            var result = new BrowsingResult();
            Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] BrowseVariables: Branch={branch}; Parameters={string.Join(",", parameters ?? new string[0])}; Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var response =
                    await _authenticator.Request<BrowsingResult>(
                        (b, d) =>
                            _webClient.GetJson<BrowsingResult>(_registry.BrowseVariables(branch, endPoint.Url, ""), b, d, frame, token));
                result = response;

                if (result.VariableCollections == null)
                    result.VariableCollections = new List<BrowsingObject>();

                // Paging continues while the last reply had a non-empty page, so the loop ends
                // only after one extra request returns null, a null list or an empty list.
                // Example: pages of 50 and 20 entries lead to a third request; if that returns 0
                // entries, result holds 70.
                while (response?.VariableCollections != null && response.VariableCollections.Count != 0)
                {
                    // The delegate reads response before the new reply is assigned, so it uses the
                    // previous page's iterator. A # in that name is sent as %23 so the URL does
                    // not treat it as a fragment start; for example, iterator Plant#3 goes out as
                    // Plant%233.
                    response =
                        await _authenticator.Request(
                            (b, d) =>
                                _webClient.GetJson<BrowsingResult>(_registry
                                    .BrowseVariables(
                                        branch,
                                        endPoint.Url,
                                        response.VariableCollectionIterator.VariableName.Replace("#", "%23")),
                                    b, d, frame, token)

                    );

                    if (response != null && response.VariableCollections != null)
                    { 
                        result.VariableCollections.AddRange(response.VariableCollections);
                    }
                }

                Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] BrowseVariables result");
                return result;
            }
            else
            {
                Messager.LogWarn("[REALTIMEDATA]", $"[{frame}] BrowseVariables is not supported {endPoint}");
                throw new NotSupportedException("RealtimeData");
            }
        }

        /// <summary>
        /// Creates a new subscription that will watch the variables until the subscription is terminated.
        /// </summary>
        /// <param name="filter">Static variable list or a filter to parse variable list at each poll.</param>
        /// <param name="token">The cancellation token to interrupt this operation</param>
        public async Task<RealTimeSubscriptionResult> Subscribe(VariableRequestParameters filter, CancellationToken token)
        {
            // EnsureLoaded runs before the try block, so its failures propagate without the debug
            // log below.
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.RealtimeDataEndPoint.Value;
            try
            {
                Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] Subscribe: Filter={filter}; EndPoint={endPoint}");
                if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
                {
                    // filter is sent as subscriptionParameters, and continualConfirmation is
                    // always false.
                    var result =
                        await _authenticator.Request(
                            (b, d) =>
                                _webClient
                                    .PostJson<RealTimeSubscriptionResult>(
                                        _registry.SubscribeVariables(
                                            endPoint.Url
                                        ),
                                        b, d,
                                        new { subscriptionParameters = filter, continualConfirmation = false }, frame, token
                            )
                        );

                    // A null reply, or one with an empty or missing subscriptionId, becomes a
                    // BrareTec. A returned result therefore always has a non-empty subscriptionId.
                    if (string.IsNullOrEmpty(result?.subscriptionId))
                        throw new BrareTec("Subscription failed", new Exception("Subscription was not successfull."));
                    Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] Subscribe result: ID={result.subscriptionId}; EndPoint={endPoint}");
                    return result;
                }
                else
                {
                    Messager.LogWarn("[REALTIMEDATA]", $"[{frame}] Subscribe is not supported {endPoint}");
                    throw new NotSupportedException("RealtimeData");
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so NotSupportedException and BrareTec still reach the
                // caller.
                Messager.LogDebug("[REALTIMEDATA]", $"[{frame}] Subscribe error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Call to close the underlying real-time data subscription on server.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="token">The cancellation token to interrupt this operation</param>
        public async Task<bool> UnSubscribe(string subscriptionId, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.RealtimeDataEndPoint.Value;
            // As in Subscribe, EnsureLoaded failures escape before this try block. Everything
            // after it is caught and turned into false, including the NotSupportedException and
            // BrareTec thrown inside.
            try
            {
                Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] UnSubscribe: ID={subscriptionId}; Endpoint={endPoint}");
                if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
                {
                    var result =
                        await _authenticator.Request<Result>(
                            (b, d) =>
                                _webClient
                                    .Delete<Result>(
                                        _registry.UnSubscribeVariables(subscriptionId,
                                            endPoint.Url
                                        ),
                                        b, d, frame, token
                            )
                        );

                    // A null reply counts as success. Only a non-null Result with a code other
                    // than S_Ok raises an error, and the server description becomes its message.
                    if (result != null && result.Code != ResultCode.S_Ok)
                    {
                        Messager.LogDebug("[REALTIMEDATA]", $"[{frame}] UnSubscribe error: Code={result.Code}; Description={result.Description}");
                        throw new BrareTec(new ErrorModel() { Message = result.Description, Code = result.Code });
                    }
                    return true;
                }
                else
                {
                    Messager.LogWarn("[REALTIMEDATA]", $"[{frame}] UnSubscribe is not supported {endPoint}");
                    throw new NotSupportedException("RealtimeData");
                }
            }
            catch (Exception ex)
            {
                Messager.LogDebug("[REALTIMEDATA]", $"[{frame}] UnSubscribe error: {ex.Message}");
                // Because of this, the caller cannot tell an unsupported endpoint from a server
                // error or a transport failure; the cause appears only in the debug log.
                return false;
            }
        }

        /// <summary>
        /// Polls the variables to watch for updates.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="token">The cancellation token to interrupt this operation</param>
        /// <returns>All updates since the last call to this method.</returns>
        public async Task<List<RealTimePollingResult>> PollVariables(string subscriptionId, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.RealtimeDataEndPoint.Value;

            Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] PollVariables: ID={subscriptionId}; Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // The list is returned exactly as the server sent it. The log counts a null list
                // as zero entries, and the null itself is passed back to the caller unchanged.
                var response = await _authenticator.Request(
                        (b, d) =>
                            _webClient.GetJson<List<RealTimePollingResult>>(_registry.PollVariablesSubscription(subscriptionId, endPoint.Url), b, d, frame, token)
                        );
                Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] PollVariables result: ID={subscriptionId}; Vars count={response?.Count ?? 0}; Endpoint={endPoint}");
                return response;
            }
            else
            {
                Messager.LogWarn("[REALTIMEDATA]", $"[{frame}] PollVariables is not supported {endPoint}");
                throw new NotSupportedException("RealtimeData");
            }
        }


        /// <summary>
        /// Gets the variable configuration.
        /// </summary>
        /// <param name="token">The cancellation token to interrupt this operation</param>
        /// <returns>Collection of variable configuration belonging to the default website.</returns>
        public async Task<VariablesConfiguration> GetVariableConfiguration(CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.RealtimeDataEndPoint.Value;

            Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] GetVariableConfiguration: Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {

                // Fetches a VariableConf wrapper and returns only its Variables member.
                var x =
                    await _authenticator.Request(
                            (b, d) =>
                                _webClient
                                    .GetJson<VariableConf>(_registry.VariablesConfiguration(endPoint.Url), b, d, frame, token)
                        );

                Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] GetVariableConfiguration result: Endpoint={endPoint}");
                return x.Variables;
            }
            else
            {
                Messager.LogWarn("[REALTIMEDATA]", $"[{frame}] GetVariableConfiguration is not supported {endPoint}");
                throw new NotSupportedException("RealtimeData");
            }
        }

        public async Task<FeatureStatus> Ping(CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            // endPoint is declared outside the try so the catch block can include it in its log
            // line; there it may still be null.
            ServiceEndpoint endPoint = null;
            try
            {
                // clear state
                Status.Error = null;
                await _registryService.EnsureLoaded(token, frame);
                endPoint = _registryService.RealtimeDataEndPoint.Value;

                Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] Pinging {endPoint}...");

                // A missing or unsupported endpoint is thrown as an exception so the catch block
                // records the resource message in Status.Error and marks the feature inaccessible.
                if (endPoint == null || endPoint.VersionNumber > MaxSupportedVersion)
                    throw new Exception(AppResources.ExceptionServiceNotSupported);

                var reply =
                    await _authenticator.Request<Result>((b, d) => _webClient.GetJson<Result>(_registry.PingRealtimeData(endPoint.Url), b, d, frame, token));

                // A reply with any code other than S_Ok leaves Error null but sets Accessible to
                // false.
                Status.Accessible = reply.Code == ResultCode.S_Ok;
                Messager.LogTrace("[REALTIMEDATA]", $"[{frame}] Ping {endPoint} result: Accessible={Status.Accessible}");
            }
            catch (Exception ex)
            {
                Status.Error = ex.Message;
                Status.Accessible = false;
                Messager.LogDebug("[REALTIMEDATA]", $"[{frame}] Ping {endPoint} error: {ex.Message}");
            }
            finally
            {
                // Loading is cleared on every path, success or failure, before the shared Status
                // is returned.
                Status.Loading = false;
            }
            return Status;
        }

    }
}
