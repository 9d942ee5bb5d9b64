/*
 * Declares a pingable tracking client. Tracking takes a GarlatiaEnvironmentModel, while
 * StopTracking takes only a token. GetTags and GetConfiguration have the same signatures as in
 * IGeoLocationWebClient.
 */
using ElvaTo.Garlatia.Models;
using ElvaTo.Models;
using ElvaTo.WebServices.GeoServices.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.WebServices.GeoServices.Tracking
{
    public interface ITrackingWebClient : IPingableService
    {
        Task<bool> IsSupported(CancellationToken token);

        Task Tracking(GarlatiaEnvironmentModel env, CancellationToken token);

        Task StopTracking(CancellationToken token);

        Task<List<TemporaryObject>> GetTags(CancellationToken token);

        Task<GeoConfigurationModel> GetConfiguration(CancellationToken token);
    }
}
