/*
 * Talks to the tracking service whose endpoint comes from the registry service. Every call first
 * awaits EnsureLoaded and reads TrackingEndPoint, and it proceeds only when an endpoint exists
 * whose VersionNumber is not above MaxSupportedVersion. Requests go through the authenticator,
 * whose callback passes useAzure and pair to the web client together with an address built by
 * TrackingRegistry. Ping records its outcome in the one Status object it returns, while the other
 * calls log a warning and throw NotSupportedException when the endpoint is missing or too new.
 * Each call takes a frame number from Config to tag its log lines.
 */
using ElvaTo.Authenticator;
using ElvaTo.WebClient;
using ElvaTo.Models;
using System.Threading.Tasks;
using System.Threading;
using System;
using Net.Shared.Helpers;
using ElvaTo.WebServices.GeoServices.Models;
using System.Collections.Generic;
using ElvaTo.Exceptions;
using ElvaTo.WebClient.Models;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Core.RegistryService;
using ElvaTo.Core.AppConfiguration;
using ElvaTo.Garlatia.Models;

namespace ElvaTo.WebServices.GeoServices.Tracking
{
    public class TrackingWebClient : ITrackingWebClient, IPingableService
    {
        /// <summary>
        /// Every method treats an endpoint whose VersionNumber compares greater than this as
        /// unsupported.
        /// </summary>
        public const string MaxSupportedVersion = "2.0";

        private readonly IWebClient _webClient;
        private readonly TrackingRegistry _registry;
        private readonly IRegistryService _registryService;
        private readonly IAuthenticator _authenticator;

        /// <summary>
        /// Created once in the constructor and changed by each Ping, so anyone holding it sees the
        /// latest result.
        /// </summary>
        public FeatureStatus Status { get; }

        public TrackingWebClient(IAuthenticator authenticator, IRegistryService registryService)
        {
            Status = new FeatureStatus(ServerHealthManager.Features.Tracking, true);
            // Each instance owns its own web client and address builder; only the authenticator
            // and the registry service are passed in.
            _webClient = new WebClient.WebClient();
            _registry = new TrackingRegistry();
            _authenticator = authenticator;
            _registryService = registryService;
        }

        /// <summary>
        /// Any failure, cancellation included, is reported as false instead of being thrown.
        /// </summary>
        public async Task<bool> IsSupported(CancellationToken token)
        {
            try
            {
                await _registryService.EnsureLoaded(token);
                var endPoint = _registryService.TrackingEndPoint.Value;
                return (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion);
            }
            catch
            {
                return false;
            }
        }

        public async Task<FeatureStatus> Ping(CancellationToken token)
        {
            // Declared outside the try so the catch blocks can include it in their logs; it is
            // still null if the failure came before it was read.
            ServiceEndpoint endPoint = null;
            var frame = Config.GetFrameNumber();
            try
            {
                // Clears the previous error first, so a successful ping leaves no stale message.
                Status.Error = null;
                await _registryService.EnsureLoaded(token, frame);
                endPoint = _registryService.TrackingEndPoint.Value;

                Messager.LogTrace("[TRACKING]", $"[{frame}] Pinging {endPoint}...");

                if (endPoint == null || endPoint.VersionNumber > MaxSupportedVersion)
                {
                    // Thrown inside the try, so the general catch below turns it into Accessible =
                    // false with this message instead of letting it reach the caller.
                    throw new Exception(Resources.AppResources.ExceptionServiceNotSupported);
                }

                var result = await _authenticator.Request(
                    (useAzure, pair) => _webClient.GetJson<ErrorModel>(_registry.PingTracking(endPoint.Url),
                        useAzure, pair, frame, token));


                if (result != null)
                {
                    Messager.LogDebug("[TRACKING]", $"[{frame}] Ping {endPoint} error returned: Code={result.Code} Message={result.Message}");
                    Status.Error = result.Message;
                }

                // Accessible when no error model came back, or when the returned model has Result
                // 1; any returned Message is still kept in Error even in that case.
                Status.Accessible = result == null || result.Result == 1;
                Messager.LogTrace("[TRACKING]", $"[{frame}] Ping {endPoint} result: Accessible={Status.Accessible}");

            }
            catch (TaskCanceledException)
            {
                // Cancellation marks the feature inaccessible and is rethrown; Error stays cleared
                // on this path.
                Status.Accessible = false;
                Messager.LogTrace("[TRACKING]", $"[{frame}] Ping {endPoint} cancelled");

                throw;
            }
            catch (SvRequestCancelledException ex)
            {
                // This cancellation keeps its message in Error before it is rethrown.
                Status.Error = ex.Message;
                Status.Accessible = false;
                Messager.LogTrace("[TRACKING]", $"[{frame}] Ping {endPoint} cancelled: SvRequestCancelledException");

                throw;
            }
            catch (Exception ex)
            {
                Status.Error = ex.Message;
                Status.Accessible = false;
                Messager.LogDebug("[TRACKING]", $"[{frame}] Ping error: {ex.Message}");
            }
            finally
            {
                // Runs on every path, the rethrows included, so Loading is always cleared once a
                // ping ends.
                Status.Loading = false;
            }

            return Status;
        }

        public async Task Tracking(GarlatiaEnvironmentModel env, CancellationToken token)
        {
            var frame = Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.TrackingEndPoint.Value;
            // env may be null, in which case the tag count logs as 0.
            Messager.LogTrace("[TRACKING]", $"[{frame}] Send environment to {endPoint}. Tags count={env?.Tags?.Count ?? 0}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // Posts the environment model as the JSON body; errors from the authenticator or
                // the web client reach the caller.
                await _authenticator.Request(
                    (useAzure, pair) => _webClient.PostJson(_registry.Track(endPoint.Url),
                        useAzure, pair, env, frame, token));

                Messager.LogTrace("[TRACKING]", $"[{frame}] Sent environment to {endPoint} succesfully. Tags count={env?.Tags?.Count ?? 0}");
            }
            else
            {
                Messager.LogWarn("[TRACKING]", $"[{frame}] Send environment is not supported {endPoint}");
                throw new NotSupportedException("Tracking");
            }
        }

        public async Task StopTracking(CancellationToken token)
        {
            var frame = Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.TrackingEndPoint.Value;
            Messager.LogTrace("[TRACKING]", $"[{frame}] StopTracking {endPoint}");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // Posts an empty string as the body through the silent variant of the post call.
                await _authenticator.Request(
                    (useAzure, pair) => _webClient.SilentPostJson(_registry.StopTracking(endPoint.Url),
                        useAzure, pair, string.Empty, frame, token));
            }
            else
            {
                Messager.LogWarn("[TRACKING]", $"[{frame}] StopTracking is not supported {endPoint}");
                throw new NotSupportedException("Tracking");
            }
        }

        public async Task<List<TemporaryObject>> GetTags(CancellationToken token)
        {
            var frame = Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.TrackingEndPoint.Value;
            Messager.LogTrace("[TRACKING]", $"[{frame}] GetTags from {endPoint}...");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                var tags = await _authenticator.Request(
                    (useAzure, pair) => _webClient.GetJson<List<TemporaryObject>>(_registry.GetTrackingTags(endPoint.Url),
                        useAzure, pair, frame, token));

                // The returned list may be null; the log then counts it as 0, and it is returned
                // unchanged.
                Messager.LogTrace("[TRACKING]", $"[{frame}] GetTags returned {tags?.Count ?? 0} tags from {endPoint}...");
                return tags;
            }

            Messager.LogWarn("[TRACKING]", $"[{frame}] GetTags is not supported {endPoint}");
            throw new NotSupportedException("Tracking");
        }

        public async Task<GeoConfigurationModel> GetConfiguration(CancellationToken token)
        {
            var frame = Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endPoint = _registryService.TrackingEndPoint.Value;
            Messager.LogTrace("[TRACKING]", $"[{frame}] GetConfiguration from {endPoint}...");

            if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
            {
                // Follows the same flow as GetTags but deserializes a single configuration model.
                var configuration = await _authenticator.Request(
                    (useAzure, pair) => _webClient.GetJson<GeoConfigurationModel>(_registry.GetTrackingConfiguration(endPoint.Url),
                        useAzure, pair, frame, token));
        
                Messager.LogTrace("[TRACKING]", $"[{frame}] GetConfiguration returned configuration from {endPoint}...");
                return configuration;
            }

            Messager.LogWarn("[TRACKING]", $"[{frame}] GetConfiguration is not supported {endPoint}");
            throw new NotSupportedException("Tracking");
        }
    }
}
