/*
 * Asks a registry endpoint which URLs serve each backend service and publishes the chosen endpoint
 * for each service in an observable property. Update sets the registry address and marks the data
 * stale. EnsureLoaded then makes one GET with the required service names and versions, picks one
 * endpoint per service and sets loaded, so later calls return at once. On any failure all
 * endpoints are cleared to null, loaded stays false and the exception propagates, so the next call
 * tries again. Ping wraps EnsureLoaded and records the outcome in a FeatureStatus rather than
 * throwing, except on cancellation.
 */
using Net.Shared.Helpers;
using Net.Shared.Property;
using Newtonsoft.Json;
using ElvaTo.Core;
using ElvaTo.Exceptions;
using ElvaTo.WebClient;
using ElvaTo.WebServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace ElvaTo.Core.RegistryService
{
    public class RegistryService : IRegistryService, IPingableService
    {
        /// <summary>
        /// True only after a successful load; Update and any load failure reset it, and it is the
        /// only cache check EnsureLoaded makes.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// The names and versions sent to the registry. The names must match the ones looked up in
        /// EnsureLoaded, where OAuth fills AuthenticationEndPoint.
        /// </summary>
        private List<ServiceRequest> RequiredVersions = new List<ServiceRequest>
        {
            new ServiceRequest{Name = "GeoLocation", Version = "2.0"},
            new ServiceRequest{Name = "Tracking", Version = "2.0"},
            new ServiceRequest{Name = "Messaging", Version = "2.0"},
            new ServiceRequest{Name = "GraphicalData", Version = "2.0"},
            new ServiceRequest{Name = "HistoricalData", Version = "2.0"},
            new ServiceRequest{Name = "OAuth", Version = "2.0"},
            new ServiceRequest{Name = "RealtimeAlarm", Version = "2.0"},
            new ServiceRequest{Name = "RealtimeData", Version = "2.0"},
        };

        private string _registryServiceEndPoint;
        private readonly IRawRestClient _rawRestClient;

        /// <summary>
        /// Each Value is set on every load attempt: on success it gets the chosen endpoint, or null
        /// when the registry offered none; on failure it gets null.
        /// </summary>
        public ValueProperty<ServiceEndpoint> GeoLocationEndPoint { get; private set; }
        public ValueProperty<ServiceEndpoint> TrackingEndPoint { get; private set; }
        public ValueProperty<ServiceEndpoint> MessagingEndPoint { get; private set; }
        public ValueProperty<ServiceEndpoint> GraphicalDataEndPoint { get; private set; }
        public ValueProperty<ServiceEndpoint> HistoricalDataEndPoint { get; private set; }
        public ValueProperty<ServiceEndpoint> AuthenticationEndPoint { get; private set; }
        public ValueProperty<ServiceEndpoint> RealtimeAlarmEndPoint { get; private set; }
        public ValueProperty<ServiceEndpoint> RealtimeDataEndPoint { get; private set; }

        public Models.FeatureStatus Status { get; }

        public RegistryService()
        {
            Status = new Models.FeatureStatus("LabelRegistryService", false);
            loaded = false;
            _rawRestClient = new RawRestClient();
            GeoLocationEndPoint = new ValueProperty<ServiceEndpoint>();
            TrackingEndPoint = new ValueProperty<ServiceEndpoint>();
            MessagingEndPoint = new ValueProperty<ServiceEndpoint>();
            GraphicalDataEndPoint = new ValueProperty<ServiceEndpoint>();
            HistoricalDataEndPoint = new ValueProperty<ServiceEndpoint>();
            AuthenticationEndPoint = new ValueProperty<ServiceEndpoint>();
            RealtimeAlarmEndPoint = new ValueProperty<ServiceEndpoint>();
            RealtimeDataEndPoint = new ValueProperty<ServiceEndpoint>();
        }

        /// <summary>
        /// Only records the address and invalidates the cache; no request is made until
        /// EnsureLoaded or Ping runs. Returns this so calls can be chained.
        /// </summary>
        public IRegistryService Update(string registryServiceEndPoint)
        {
            _registryServiceEndPoint = registryServiceEndPoint;
            loaded = false;
            return this;
        }

        /// <summary>
        /// Serializes the request list to JSON and URL-encodes it into the services query
        /// parameter, giving {endPoint}/Registry?services= followed by the encoded array of
        /// Name/Version objects.
        /// </summary>
        private string RegistryUrl(string endPoint, IEnumerable<ServiceRequest> requiredVersions)
        {
            var str = JsonConvert.SerializeObject(requiredVersions);
            return $"{endPoint}/Registry?services={HttpUtility.UrlEncode(str)}";
        }


        private class Service
        {
            public string Name { get; set; }

            public System.Collections.ObjectModel.Collection<ServiceEndpoint> Endpoints { get; set; }

            public override string ToString()
            {
                return Name + " (" + string.Join(",", Endpoints?.Select(x=>x.ToString()) ?? Enumerable.Empty<string>()) + ")";
            }
        }

        private class ServiceRequest
        {
            public string Name { get; set; }
            public string Version { get; set; }

            public override string ToString()
            {
                return $"{Name} {Version}";
            }
        }

        /// <summary>
        /// Takes the first service whose name matches, ignoring case, keeps its Public or All
        /// endpoints and returns the one with the highest version. A missing service, or one with
        /// no such endpoint, gives null. With 2.0 and 2.1 both Public, 2.1 is chosen.
        /// </summary>
        private ServiceEndpoint GetEndpoint(List<Service> services, string name)
        {
            return services
                .Where(s => string.Equals(s.Name, name, StringComparison.CurrentCultureIgnoreCase))
                .Select(s => s.Endpoints
                    .Where(x => x.Area == ServiceArea.Public || x.Area == ServiceArea.All)
                    .OrderByDescending(x => x.VersionNumber)
                    .FirstOrDefault()
                ).FirstOrDefault()
            ;
        }

        /// <summary>
        /// frame tags the log lines of one call. A frame of 0 takes a fresh number from the
        /// configuration, while Ping passes its own number so both methods log under the same one.
        /// </summary>
        public async Task EnsureLoaded(CancellationToken token, int frame = 0)
        {
            if (loaded) return;

            if (frame == 0)
            {
                frame = AppConfiguration.Config.GetFrameNumber();
            }

            try
            {
                // Update must have set the registry address first; a null address gives a URL that
                // starts with /Registry.
                var url = RegistryUrl(_registryServiceEndPoint, RequiredVersions);
                Messager.LogDebug("[REGISTRY]", $"[{frame}] RegistryService call to {url}");
                // Certificate errors are ignored and no authentication header is sent; the
                // response body is parsed as a JSON list of Service entries.
                var result = await _rawRestClient.RawRequest(
                    new KeyValuePair<HttpMethod, string>(HttpMethod.Get, url),
                    ignoreCertificateErrors: true,
                    authenticationHeaderToValue: new KeyValuePair<string, string>(),
                    body: null,
                    handleResponse: (x) => WebClient.WebClient.JsonResponse<List<Service>>(x, frame),
                    cancellationToken: token
                );
                // An empty or missing answer is treated as a failure, so the catch block clears
                // every endpoint.
                if (result == null || result.Count == 0) throw new NotSupportedException("Registry");

                Messager.LogDebug("[REGISTRY]", $"[{frame}] RegistryService result: {string.Join("; ", result)}; url={url}");

                GeoLocationEndPoint.Value = GetEndpoint(result, "GeoLocation");
                TrackingEndPoint.Value = GetEndpoint(result, "Tracking");
                MessagingEndPoint.Value = GetEndpoint(result, "Messaging");
                GraphicalDataEndPoint.Value = GetEndpoint(result, "GraphicalData");
                HistoricalDataEndPoint.Value = GetEndpoint(result, "HistoricalData");
                AuthenticationEndPoint.Value = GetEndpoint(result, "OAuth");
                RealtimeAlarmEndPoint.Value = GetEndpoint(result, "RealtimeAlarm");
                RealtimeDataEndPoint.Value = GetEndpoint(result, "RealtimeData");

                // Set last, so an exception in any lookup above leaves the service unloaded.
                this.loaded = true;
            }
            catch (Exception ex)
            {
                // Clears every endpoint, including those from an earlier successful load, then
                // rethrows so the caller sees the failure.
                Messager.LogWarn("[REGISTRY]", $"[{frame}] RegistryService error: {ex.Message}");
                GeoLocationEndPoint.Value = null;
                TrackingEndPoint.Value = null;
                MessagingEndPoint.Value = null;
                GraphicalDataEndPoint.Value = null;
                HistoricalDataEndPoint.Value = null;
                AuthenticationEndPoint.Value = null;
                RealtimeAlarmEndPoint.Value = null;
                RealtimeDataEndPoint.Value = null;
                this.loaded = false;
                throw;
            }
        }

        /// <summary>
        /// Updates the shared Status object in place and returns it. Accessible is true after a
        /// load; otherwise it is false and Error holds the message. Both cancellation types are
        /// rethrown after the status is marked, other errors are swallowed, and Loading is cleared
        /// in every case.
        /// </summary>
        public async Task<Models.FeatureStatus> Ping(CancellationToken token)
        {
            int frame = AppConfiguration.Config.GetFrameNumber();
            try
            {
                Status.Error = null;

                Messager.LogTrace("[REGISTRY]", $"[{frame}] Pinging {_registryServiceEndPoint}...");
                // Returns at once when the endpoints are already loaded, so repeated pings make no
                // request until Update invalidates the cache.
                await EnsureLoaded(token, frame);
                Status.Accessible = true;
                Messager.LogTrace("[REGISTRY]", $"[{frame}] Ping {_registryServiceEndPoint} result: Accessible={Status.Accessible}");
            }
            catch (TaskCanceledException)
            {
                Status.Accessible = false;
                Messager.LogTrace("[MESSAGING]", $"[{frame}] Ping {_registryServiceEndPoint} cancelled");
                throw;
            }
            catch (SvRequestCancelledException ex)
            {
                Status.Error = ex.Message;
                Status.Accessible = false;
                Messager.LogTrace("[MESSAGING]", $"[{frame}] Ping {_registryServiceEndPoint} cancelled: SvRequestCancelledException");
                throw;
            }
            catch (Exception ex)
            {
                Status.Error = ex.Message;
                Status.Accessible = false;
                Messager.LogDebug("[MESSAGING]", $"[{frame}] Ping {_registryServiceEndPoint} error: {ex.Message}");
            }
            finally
            {
                Status.Loading = false;
            }
            return Status;
        }
    }

    public class ServiceEndpoint
    {
        public string Url { get; set; }

        public string Version { get; set; }

        public ServiceArea Area { get; set; }

        /// <summary>
        /// Parsed from Version on each read and left out of JSON; GetEndpoint orders endpoints by
        /// it.
        /// </summary>
        [JsonIgnore]
        public SemVersion VersionNumber => SemVersion.Parse(Version);

        public override string ToString()
        {
            return $"{Url} ({Version} {Area})";
        }
    }
}
