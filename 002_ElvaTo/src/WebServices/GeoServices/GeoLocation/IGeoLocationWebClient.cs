/*
 * Declares a pingable geo-location client. It checks support, performs or adds a GeoActionModel,
 * lists GeoLocationModel actions for a GarlatiaEnvironmentModel, loads sized images, and reads
 * tags and configuration. Every call takes a CancellationToken.
 */
using ElvaTo.Helpers;
using ElvaTo.WebServices.GeoServices.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using ElvaTo.Models;
using ElvaTo.Garlatia.Models;

namespace ElvaTo.WebServices.GeoServices.GeoLocation
{
    public interface IGeoLocationWebClient : IPingableService
    {
        Task<bool> IsSupported(CancellationToken token);

        Task PerformActionOnServer(GeoActionModel geoAction, CancellationToken token);

        Task AddAction(GeoActionModel geoAction, CancellationToken token);

        Task<List<GeoLocationModel>> GetActions(GarlatiaEnvironmentModel env, CancellationToken token);

        /// <summary>
        /// The caller supplies the ImageCacheManager and the width and height. Progress is optional
        /// and defaults to null, which is why it comes after the token.
        /// </summary>
        Task<ImageSource> GetImage(ImageCacheManager cacheManager, string imageId, int width, int height, CancellationToken token, IProgress<double> progress = null);

        Task<List<TemporaryObject>> GetTags(CancellationToken token);

        Task<GeoConfigurationModel> GetConfiguration(CancellationToken token);
    }
}
