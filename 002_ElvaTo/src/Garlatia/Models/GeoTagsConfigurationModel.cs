/*
 * Stores a remanence value for each tag type and resolves the one to use for an endpoint. Each
 * static method first checks the app-wide UseDefaultExpirationPeriod switch. When the switch is
 * off, the method returns the app's own expiration period for that tag type. When it is on, the
 * method uses the endpoint's configured value and falls back to the app period.
 */
using ElvaTo.Core;

namespace ElvaTo.Garlatia.Models
{
    public class GeoTagsConfigurationModel
    {
        public double DefaultRemanenceBeacons { get; set; }
        public double DefaultRemanenceNFCs { get; set; }
        public double DefaultRemanenceQRCodes { get; set; }
        public double DefaultRemanenceWiFis { get; set; }
        public double DefaultRemanenceGPS { get; set; }

        public static double RemanenceBeacons(string endpoint)
        {
            if (!AppConfiguration.Config.UseDefaultExpirationPeriod)
            {
                return AppConfiguration.Config.ExpirationPeriodBeacons;
            }

            // The ?? fallback applies only when there is no configuration or no
            // GeoTagsConfiguration. The property is a non-nullable double, so a
            // GeoTagsConfiguration whose value was never set returns 0, not the app period.
            // Example: a stored DefaultRemanenceBeacons of 30 returns 30, and an endpoint with no
            // configuration returns ExpirationPeriodBeacons.
            return GeoConfigurationModel.For(endpoint)?.GeoTagsConfiguration?.DefaultRemanenceBeacons ??
                   AppConfiguration.Config.ExpirationPeriodBeacons;
        }

        /// <summary>
        /// The remaining methods follow the same pattern as RemanenceBeacons, each with its own app
        /// period: Nfc, QrCodes, Wifis and Gps.
        /// </summary>
        public static double RemanenceNFCs(string endpoint)
        {
            if (!AppConfiguration.Config.UseDefaultExpirationPeriod)
            {
                return AppConfiguration.Config.ExpirationPeriodNfc;
            }

            return GeoConfigurationModel.For(endpoint)?.GeoTagsConfiguration?.DefaultRemanenceNFCs ??
                   AppConfiguration.Config.ExpirationPeriodNfc;
        }

        public static double RemanenceQRCodes(string endpoint)
        {
            if (!AppConfiguration.Config.UseDefaultExpirationPeriod)
            {
                return AppConfiguration.Config.ExpirationPeriodQrCodes;
            }

            return GeoConfigurationModel.For(endpoint)?.GeoTagsConfiguration?.DefaultRemanenceQRCodes ??
                   AppConfiguration.Config.ExpirationPeriodQrCodes;
        }

        public static double RemanenceWiFis(string endpoint)
        {
            if (!AppConfiguration.Config.UseDefaultExpirationPeriod)
            {
                return AppConfiguration.Config.ExpirationPeriodWifis;
            }

            return GeoConfigurationModel.For(endpoint)?.GeoTagsConfiguration?.DefaultRemanenceWiFis ??
                   AppConfiguration.Config.ExpirationPeriodWifis;
        }

        public static double RemanenceGPS(string endpoint)
        {
            if (!AppConfiguration.Config.UseDefaultExpirationPeriod)
            {
                return AppConfiguration.Config.ExpirationPeriodGps;
            }

            return GeoConfigurationModel.For(endpoint)?.GeoTagsConfiguration?.DefaultRemanenceGPS ??
                   AppConfiguration.Config.ExpirationPeriodGps;
        }
    }
}
