/*
 * Calls the historical data service to subscribe to logs and trends, poll them, unsubscribe, read
 * the log list configuration and check availability. Each request method gets a frame number and
 * waits for the registry service to load. It then reads the historical data endpoint and proceeds
 * only when that endpoint exists and its version is at most MaxSupportedVersion; otherwise it logs
 * a warning and throws NotSupportedException. The web client call is wrapped in a lambda handed to
 * the authenticator, which runs it with the flag and key/value pair the web client takes.
 * Subscribe and SubscribeTrend return the ID that the matching poll and unsubscribe calls expect.
 * Ping records its outcome in the shared Status object instead of throwing.
 */
using Newtonsoft.Json;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Authenticator;
using ElvaTo.Core;
using ElvaTo.Core.RegistryService;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebClient;
using ElvaTo.WebClient.Const;
using ElvaTo.WebClient.Models;
using ElvaTo.WebServices.HistoricalData.Models.Log;
using ElvaTo.WebServices.HistoricalData.Models.Trend;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.WebServices.HistoricalData
{
    /// <summary>
    /// Web client for the historical data service.
    /// </summary>
    public class HistoricalDataWebClient : IHistoricalDataWebClient, IPingableService
    {
        /// <summary>
        /// Highest endpoint version this client accepts; it is cast to SemVersion before each
        /// comparison, so an endpoint at 2.0 passes and one at 2.1 is rejected.
        /// </summary>
        public const string MaxSupportedVersion = "2.0";

        /// <summary>
        /// Created by the constructor rather than injected; it makes the GET, POST and DELETE calls
        /// issued inside the authenticator lambdas.
        /// </summary>
        readonly IWebClient _webClient;
        /// <summary>
        /// Builds the request target for each operation from the endpoint URL, plus the
        /// subscription ID and time range where an operation needs them.
        /// </summary>
        readonly HistoricalDataRegistry _registry;
        /// <summary>
        /// Every method here awaits EnsureLoaded on this service before reading
        /// HistoricalDataEndPoint.
        /// </summary>
        readonly IRegistryService _registryService;
        /// <summary>
        /// Runs each request lambda and supplies the flag and key/value pair that the lambda
        /// forwards to the web client.
        /// </summary>
        readonly IAuthenticator _authenticator;

        /// <summary>
        /// Web WebServices availability and error information.
        /// </summary>
        public FeatureStatus Status { get; }

        public HistoricalDataWebClient(IAuthenticator authenticator, IRegistryService registryService)
        {
            // The one Status instance is created here; Ping later changes its properties instead
            // of replacing it, so callers holding it see later ping results.
            Status = new FeatureStatus(ServerHealthManager.Features.HistoricalData, false);
            _webClient = new WebClient.WebClient();
            _registry = new HistoricalDataRegistry();
            _authenticator = authenticator;
            _registryService = registryService;
        }

        /// <summary>
        /// Posts the LogRequestParameters, to get the Subscription ID that will be used for further operation
        /// </summary>
        /// <param name="filter">Filter.</param>
        /// <param name="token">Token.</param>
        public async Task<string> Subscribe(LogRequestParameters filter, CancellationToken token)
        {
            // The frame number tags every trace and warning of this call and is also passed to
            // EnsureLoaded and the web client.
            var frame = AppConfiguration.Config.GetFrameNumber();
			// Loading has to finish before HistoricalDataEndPoint.Value is read on the next line.
			await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.HistoricalDataEndPoint.Value;
            Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] Subscribe: Filter={filter}; EndPoint={endPoint}");
            // A null endpoint, or one newer than MaxSupportedVersion, skips the request and falls
            // through to the warning and NotSupportedException below.
            if (endPoint != null && endPoint.VersionNumber <= (SemVersion)MaxSupportedVersion)
            {
                // The lambda captures endPoint, filter, frame and token; the authenticator
                // supplies the remaining two arguments the web client takes next to the URL.
                Func<bool, KeyValuePair<string, string>, Task<string>> func = (b, pair) =>
                {
                    return _webClient.PostJson<string>(_registry.LogSubscribe(endPoint.Url), b, pair, filter, frame, token);
                };
				// The subscription ID comes from the POST reply, as handed back by the
				// authenticator.
				var result = await _authenticator.Request(func);
                Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] Subscribe result: ID={result}; EndPoint={endPoint}");
                return result;
            }
            // Reached only when the endpoint is missing or too new; callers can call IsSupported
            // first, which applies the same test.
            Messager.LogWarn("[HISTORICALDATA]", $"[{frame}] Subscribe is not supported {endPoint}");
            throw new NotSupportedException("HistoricalData");
        }

        /// <summary>
        /// Unsubscribes the log subscription
        /// </summary>
        /// <param name="subscriptionId">ID.</param>
        /// <param name="token">Token.</param>
        public async Task<bool> UnSubscribe(string subscriptionId, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.HistoricalDataEndPoint.Value;
            Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] UnSubscribe: ID={subscriptionId}; Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= (SemVersion)MaxSupportedVersion)
            {
                // Unsubscribing sends a DELETE and reads back a Result rather than a plain value.
                Func<bool, KeyValuePair<string, string>, Task<Result>> func = (b, pair) =>
				{
					return _webClient.Delete<Result>(_registry.LogUnSubscribe(subscriptionId, endPoint.Url), b, pair, frame, token);
				};
				var result = await _authenticator.Request(func);
                Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] UnSubscribe result: Code={result.Code}; Description={result.Description}; Endpoint={endPoint}");
                // True only for ResultCode.S_Ok; any other code yields false without throwing, and
                // the code and description appear only in the trace above.
                return result.Code == ResultCode.S_Ok;
            }
            Messager.LogWarn("[HISTORICALDATA]", $"[{frame}] UnSubscribe is not supported {endPoint}");
            throw new NotSupportedException("HistoricalData");
        }

        /// <summary>
        /// Polling of the information of the subscription given in parameter. 
        /// </summary>
        /// <param name="subscriptionId">ID</param>
        /// <param name="begin">Begin timestamp.</param>
        /// <param name="end">End timestamp.</param>
        /// <param name="token">Token.</param>
        public async Task<LogPollSubscriptionResult> PollLogs(string subscriptionId, DateTime begin, DateTime end, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.HistoricalDataEndPoint.Value;
            Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] PollLogs: ID={subscriptionId}; Begin={begin}; End={end}; Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= (SemVersion)MaxSupportedVersion)
            {
                Func<bool, KeyValuePair<string, string>, Task<LogPollSubscriptionResult>> func = (b, pair) =>
				{
					// LogGet builds the request from the subscription ID, the begin and end
					// timestamps and the endpoint URL.
					return _webClient.GetJson<LogPollSubscriptionResult>(_registry.LogGet(subscriptionId, begin, end, endPoint.Url), b, pair, frame, token);
				};
				// Unlike Subscribe, the poll result is returned straight from the authenticator
				// with no result trace.
				return await _authenticator.Request(func);
            }
            Messager.LogWarn("[HISTORICALDATA]", $"[{frame}] PollLogs is not supported {endPoint}");
            throw new NotSupportedException("HistoricalData");
        }

        #region Trend



        /// <summary>
        /// Posts the TrendRequestParameters, to get the Subscription ID that will be used for further operation
        /// </summary>
        /// <param name="filter">Filter.</param>
        /// <param name="token">Token.</param>
        public async Task<string> SubscribeTrend(TrendRequestParameters filter, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.HistoricalDataEndPoint.Value;
            Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] SubscribeTrend: Filter={filter}; Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= (SemVersion)MaxSupportedVersion)
            {
                Func<bool, KeyValuePair<string, string>, Task<string>> func = (b, pair) =>
				{
					// Same flow as Subscribe, but a TrendRequestParameters is posted to the trend
					// target; its ToString produces the Filter text in the trace above.
					return _webClient.PostJson<string>(_registry.TrendSubscribe(endPoint.Url), b, pair, filter, frame, token);
				};
				var result = await _authenticator.Request(func);
                Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] SubscribeTrend result: ID={result}; Endpoint={endPoint}");
                return result;
            }
            Messager.LogWarn("[HISTORICALDATA]", $"[{frame}] SubscribeTrend is not supported {endPoint}");
            throw new NotSupportedException("HistoricalData");
        }

        /// <summary>
        /// Unsubscribes the trend subscription
        /// </summary>
        /// <param name="subscriptionId">ID.</param>
        /// <param name="token">Token.</param>
        public async Task<bool> UnSubscribeTrend(string subscriptionId, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.HistoricalDataEndPoint.Value;
            Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] UnSubscribeTrend: ID={subscriptionId}; Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= (SemVersion)MaxSupportedVersion)
            {
                Func<bool, KeyValuePair<string, string>, Task<Result>> func = (b, pair) =>
				{
					return _webClient.Delete<Result>(_registry.TrendUnSubscribe(subscriptionId, endPoint.Url), b, pair, frame, token);
				};
				var result = await _authenticator.Request(func);
                Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] UnSubscribeTrend result: Code={result.Code}; Description={result.Description}; Endpoint={endPoint}");
                // Same success rule as UnSubscribe: true only for S_Ok.
                return result.Code == ResultCode.S_Ok;
            }
            Messager.LogWarn("[HISTORICALDATA]", $"[{frame}] UnSubscribeTrend is not supported {endPoint}");
            throw new NotSupportedException("HistoricalData");
        }

        /// <summary>
        /// Polling of the information of the subscription given in parameter. 
        /// </summary>
        /// <param name="subscriptionId">ID</param>
        /// <param name="begin">Begin timestamp.</param>
        /// <param name="end">End timestamp.</param>
        /// <param name="token">Token.</param>
        public async Task<TrendPollSubscriptionResult> PollTrend(string subscriptionId, DateTime begin, DateTime end, CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.HistoricalDataEndPoint.Value;
            Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] PollTrend: ID={subscriptionId}; Begin={begin}; End={end}; Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= (SemVersion)MaxSupportedVersion)
            {
                Func<bool, KeyValuePair<string, string>, Task<TrendPollSubscriptionResult>> func = (b, pair) =>
				{
					// The reply carries its own result code in QueryTrendRequestResult, which this
					// method passes through without checking.
					return _webClient.GetJson<TrendPollSubscriptionResult>(_registry.TrendGet(subscriptionId, begin, end, endPoint.Url), b, pair, frame, token);
				};
				return await _authenticator.Request(func);
            }
            Messager.LogWarn("[HISTORICALDATA]", $"[{frame}] PollTrend is not supported {endPoint}");
            throw new NotSupportedException("HistoricalData");
        }


        #endregion


        /// <summary>
        /// Gets the configured log lists
        /// </summary>
        public async Task<List<LogListConfiguration>> GetLogLists(CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.HistoricalDataEndPoint.Value;
            Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] GetLogLists: Endpoint={endPoint}");
            if (endPoint != null && endPoint.VersionNumber <= (SemVersion)MaxSupportedVersion)
            {
                // The service wraps the lists in a LogListConfigurationResult, which is unwrapped
                // below.
                Func<bool, KeyValuePair<string, string>, Task<LogListConfigurationResult>> func = (b, pair) =>
                {
                    return _webClient.GetJson<LogListConfigurationResult>(_registry.LogConfiguration(endPoint.Url), b, pair, frame, token);
                };
				var result = await _authenticator.Request(func);
                // The null-conditional chain keeps this trace from throwing; a null reply or a
                // null list logs a count of 0.
                Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] GetLogLists result: LogLists count={result?.LogLists?.Count ?? 0}; Endpoint={endPoint}");
                // Returns null when the reply or its loglist is missing, so callers must handle
                // null as well as an empty list.
                return result?.LogLists;
            }
            Messager.LogWarn("[HISTORICALDATA]", $"[{frame}] GetLogLists is not supported {endPoint}");
            throw new NotSupportedException("HistoricalData");
        }
        /// <summary>
        /// Requests the HistoricalData status to check for availability.
        /// If an error occurred during the operation, the FeatureStatus Error property is filled with details
        /// </summary>
        public async Task<FeatureStatus> Ping(CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            // Declared outside the try so the catch can include it in the debug message; it is
            // still null there if loading failed.
            ServiceEndpoint endPoint = null;
            try
            {
                // Clearing the previous error first means a successful ping leaves no stale
                // message behind.
                Status.Error = null;
				await _registryService.EnsureLoaded(token, frame);
                endPoint = _registryService.HistoricalDataEndPoint.Value;
                Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] Pinging {endPoint}...");
                // An unusable endpoint throws here, so the catch below stores the resource message
                // in Status.Error instead of the caller receiving an exception.
                if (endPoint == null || endPoint.VersionNumber > (SemVersion)MaxSupportedVersion)
                    throw new Exception(AppResources.ExceptionServiceNotSupported);
                Func<bool, KeyValuePair<string, string>, Task<Result>> func = (b, pair) =>
                {
                    return _webClient.GetJson<Result>(_registry.PingHistoricalData (endPoint.Url), b, pair, frame, token);
                };
				var result = await _authenticator.Request(func);
                // Accessible follows the reply code; a reply other than S_Ok leaves Error null but
                // sets Accessible to false.
                Status.Accessible = result.Code == ResultCode.S_Ok;
                Messager.LogTrace("[HISTORICALDATA]", $"[{frame}] Ping {endPoint} result: Accessible={Status.Accessible}");
            }
            catch (Exception ex)
            {
                // Any exception thrown in the try, including one from loading, becomes Error text
                // with Accessible false; Ping does not rethrow.
                Status.Error = ex.Message;
                Status.Accessible = false;
                Messager.LogDebug("[HISTORICALDATA]", $"[{frame}] Ping {endPoint} error: {ex.Message}");
            }
            finally
            {
                // Loading is set to false on both the success path and the failure path.
                Status.Loading = false;
            }
            // Returns the shared Status instance, not a snapshot of it.
            return Status;
        }

		/// <summary>
		/// Applies the same endpoint and version test as the request methods, without logging;
		/// frame 0 is passed because no frame number is taken here.
		/// </summary>
		public async Task<bool> IsSupported(CancellationToken token)
		{
			try
			{
				await _registryService.EnsureLoaded(token, 0);
                var endPoint = _registryService.HistoricalDataEndPoint.Value;
                return endPoint != null && endPoint.VersionNumber <= (SemVersion)MaxSupportedVersion;
			}
			catch
			{
				// Any exception, for instance from EnsureLoaded, is reported as unsupported
				// instead of being propagated.
				return false;
			}
		}
    }
}
