/*
 * Wraps Android and .NET networking calls behind INetworkHelper: it reports whether Wi-Fi is on,
 * lists the device's IPv4 addresses, resolves a host name, builds a proxy and probes a TCP port.
 * The members share no state. CheckNetworkConnection asks the user first, then opens the Wi-Fi
 * panel on Android 10 and later or switches Wi-Fi on directly on older versions.
 */
using Android.App;
using Net.Shared.Helpers;
using ElvaTo.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.Net;
using Android.Net.Wifi;
using Java.Net;
using WebProxy = System.Net.WebProxy;

namespace ElvaTo.Lib.Droid.Helpers
{
    public class NetworkHelper : INetworkHelper
    {
        public bool IsWiFiEnabled
        {
            get
            {
                var wifi = (WifiManager)Application.Context.GetSystemService(global::Android.Content.Context.WifiService);
                // A null manager, which occurs when the Wi-Fi service is unavailable, reads as
                // disabled instead of throwing.
                return wifi != null && wifi.IsWifiEnabled;
            }
        }

        public IEnumerable<string> GetHostAddresses()
        {
            // The query is deferred, so interfaces are read only when the result is enumerated;
            // only IPv4 addresses are kept, with no filter on loopback or interface state.
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(ni => ni.GetIPProperties().UnicastAddresses, (ni, ip) => new { ni, ip })
                .Where(b => b.ip.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(b => b.ip.Address.ToString());
        }

        public string GetHostNameIp(string hostName)
        {
            var ips = System.Net.Dns.GetHostAddresses(hostName);

            // Takes the resolver's first entry, which may be IPv6; an empty array yields an empty
            // string.
            return ips.Length == 0 ? string.Empty : ips[0].ToString();
        }

        public System.Net.IWebProxy GetDefaultProxy(string address, bool bypassOnLocal)
        {
            return new WebProxy(address, bypassOnLocal);
        }

        public async Task CheckNetworkConnection()
        {
            var turnWifiOn = await Messager.Question(Resources.AppResources.QuestionTurnWifiOn);
            if (turnWifiOn)
            {
                // From Android 10 an app can no longer switch Wi-Fi on; the system's Wi-Fi panel
                // lets the user do it.
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Q)
                {
                    // NewTask is needed because the activity is started from the application
                    // context, not from an activity.
                    Application.Context.StartActivity(new global::Android.Content.Intent(global::Android.Provider.Settings.Panel.ActionWifi).AddFlags(global::Android.Content.ActivityFlags.NewTask));
                    return;
                }
                var wifi = (WifiManager)Application.Context.GetSystemService(global::Android.Content.Context.WifiService);
                wifi.SetWifiEnabled(true);
            }
        }

        // Additional checking on local address with some timeout
        public async Task<bool> IsReachable(string address, int port, int timeoutMs)
        {
            try
            {
                var socket = new Java.Net.Socket();
                // Completes with true on connect; any failure, timeout included, is rethrown as an
                // exception carrying the formatted message, so the result is never false.
                await socket.ConnectAsync(new InetSocketAddress(address, port), timeoutMs);
                return true;
            }
            catch
            {
                throw new System.Exception(global::Net.Shared.Helpers.Misc.TryFormat(Resources.AppResources.ExceptionServerInaccessible, address));
            }
        }
    }
}
