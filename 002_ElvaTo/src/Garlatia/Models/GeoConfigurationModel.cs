/*
 * Groups the geo-tag and geo-location settings for one endpoint. For looks them up in the
 * configuration loader's storage, and Initialize passes the service version to the location
 * settings only.
 */
using Net.Shared.Property;
using ElvaTo.Core;

namespace ElvaTo.Garlatia.Models
{
    public class GeoConfigurationModel
    {
        public GeoTagsConfigurationModel GeoTagsConfiguration { get; set; }
        public GeoLocationsConfigurationModel GeoLocationsConfiguration { get; set; }

        public static GeoConfigurationModel For(string endpoint)
        {
            return Singleton<ConfigurationLoader>.Instance?.GeoConfigurationLoader?.Storage?.Get(endpoint);
        }

        public void Initialize(SemVersion serviceVersionNumber)
        {
            this.GeoLocationsConfiguration?.Initialize(serviceVersionNumber);
        }
    }
}
