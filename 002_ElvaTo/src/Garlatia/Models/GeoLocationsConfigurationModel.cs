/*
 * Holds two location permission flags, with static helpers that read them for an endpoint through
 * GeoConfigurationModel.For. A missing configuration reads as false for both flags, even though a
 * new instance starts with background tracking on.
 */
using Net.Shared.Property;

namespace ElvaTo.Garlatia.Models
{
    public class GeoLocationsConfigurationModel
    {
        public bool AllowBackgroundTracking { get; set; } = true;
        public bool AllowComissioning { get; set; }

        public static bool BackgroundTracking(string endpoint)
        {
            return GeoConfigurationModel.For(endpoint)?.GeoLocationsConfiguration?.AllowBackgroundTracking == true;
        }

        public static bool GeoTagsComissioning(string endpoint)
        {
            return GeoConfigurationModel.For(endpoint)?.GeoLocationsConfiguration?.AllowComissioning == true;
        }

        public void Initialize(SemVersion serviceVersionNumber)
        {
            // Services below version 2.0.1 get fixed values: commissioning off and background
            // tracking on, replacing whatever was loaded.
            if (serviceVersionNumber < "2.0.1")
            {
                AllowComissioning = false;
                AllowBackgroundTracking = true;
            }
        }
    }
}
