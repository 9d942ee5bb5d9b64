/*
 * Names the current Wi-Fi network for IWiFiInfo: the SSID if known, otherwise the BSSID, otherwise
 * a localised label.
 */
using ElvaTo.Helpers;
using Android.Net.Wifi;

namespace ElvaTo.Lib.Droid.Helpers
{
    public class WiFiInfo : IWiFiInfo
    {
        /// <summary>
        /// Placeholder the platform reports when the real SSID is unavailable; it is handled like
        /// an empty SSID.
        /// </summary>
        const string SsidNone = "<unknown ssid>";

        /// <summary>
        /// Получить SSID текущей беспроводной сети или, в случае если сеть скрытая, возвратить BSSID.
        /// </summary>
        public string GetWiFiId()
        {
            var wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService);

            var ssid = wifiManager.ConnectionInfo.SSID;
            var bssid = wifiManager.ConnectionInfo.BSSID;

            // Trimming spaces and double quotes strips the quotes Android puts around an SSID, so
            // "Office" in quotes comes back as Office.
            if (!string.IsNullOrEmpty(ssid) && ssid != SsidNone)
                return ssid.Trim('\x20', '\x22');

            if (!string.IsNullOrEmpty(bssid))
                return bssid.Trim('\x20', '\x22');

            return Resources.AppResources.LabelNoWiFiId;
        }
    }
}
