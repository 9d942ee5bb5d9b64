/*
 * The scan loop is driven by a broadcast receiver. StartScan requests one scan, and each
 * scan-results broadcast is turned into WiFiModel entries and passed to the environment. After
 * WifiScanInterval milliseconds another scan is requested, as long as scanning is still true and
 * the scanner is not Disabled. StopScan only clears the flag, so the loop ends at its next check.
 * BackgroundMode stops scanning in the background when always-available scanning is off, and
 * restarts it on return to the foreground. Destroy and Dispose stop the loop and unregister the
 * receiver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Net.Shared.Helpers;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Net.Shared;
using ElvaTo.Core;
using Task = System.Threading.Tasks.Task;
using ElvaTo.Garlatia.Dependencies;
using ElvaTo.Models;

namespace ElvaTo.Lib.Droid.Dependencies
{
    /// <summary>
    /// Runs Wi-Fi scans in a loop and hands each batch of results to the Garlatia environment as
    /// detected tags.
    /// </summary>
    public class WifiScanner : IDisposable
    {
        /// <summary>
        /// Raises OnScanCompleted for every broadcast it receives and passes no data; the handler
        /// reads the results from WifiManager.
        /// </summary>
        public class WifiMonitorReceiver : BroadcastReceiver
        {
            public WifiMonitorReceiver() : base()
            {

            }
            /// <summary>
            /// This constructor is the form the Xamarin.Android runtime uses when it wraps an
            /// existing Java instance.
            /// </summary>
            public WifiMonitorReceiver(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
            {

            }

            public event EventHandler OnScanCompleted;

            public override void OnReceive(Context context, Intent intent)
            {
                OnScanCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        private readonly ContextWrapper mContext;
        private readonly WifiManager mManager;
        private readonly WifiMonitorReceiver mReceiver;
        private readonly GarlatiaEnvironment mEnvironment;

        /// <summary>
        /// Static and independent of any instance: true only when Wi-Fi is enabled and
        /// always-available scanning is on.
        /// </summary>
        public static bool IsWorking
        {
            get
            {
                var wm = (WifiManager)Application.Context?.GetSystemService(Context.WifiService);

                return wm != null && wm.IsWifiEnabled && wm.IsScanAlwaysAvailable;
            }
        }

        private bool scanning;
        private bool background;
        public bool BackgroundMode
        {
            // Reads false whenever the manager is missing, whatever was last assigned.
            get
            {
                //if this is null most functions will cause a NPE without showing anything in output...
                return mManager != null && background;
            }
            // The value is stored even when Disabled. Setting true while scanning without
            // always-available scanning stops the loop; setting false while not scanning starts
            // it. Setting true with always-available scanning keeps the loop running.
            set
            {
                background = value;

                Messager.LogDebug(@"[WIFISERVICE]", $"Setting background mode to {value}...");

                if (Disabled)
                {
                    return;
                }

                if (value && mManager != null && !mManager.IsScanAlwaysAvailable && scanning)
                {
                    StopScan();
                }
                else if (!value && !scanning)
                {
                    StartScan();
                }
            }
        }
        /// <summary>
        /// Starts true and turns false only after the manager is obtained, so an exception in the
        /// constructor leaves it true.
        /// </summary>
        public bool Disabled { get; private set; } = true;

        public WifiScanner(ContextWrapper context)
        {
            try
            {
                Messager.LogDebug(@"[WIFISERVICE]", "Initializing WifiScanner...");

                mContext = context;
                mReceiver = new WifiMonitorReceiver();
                mReceiver.OnScanCompleted += WiFiReceiver_OnScanCompleted;
                // The receiver is registered before the manager check, so it is registered even
                // when the scanner ends up disabled.
                mContext.RegisterReceiver(mReceiver, new IntentFilter(WifiManager.ScanResultsAvailableAction));

                mManager = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
                mEnvironment = Kernel.Get<GarlatiaEnvironment>(true);

                if (mManager == null)
                {
                    Disabled = true;
                    Messager.LogDebug(@"[WIFISERVICE]", "Wifi is not available on this device");
                    return;
                }

                Disabled = false;
                Messager.LogInfo(@"[WIFISERVICE]", "WifiScanner is initialized");
            }
            catch (Exception e)
            {
                Disabled = true;
                Messager.LogError(@"[WIFISERVICE]", $" WifiScanner disabled. Reason: {e.Message} // {e.StackTrace}");
            }
        }

        public void StartScan()
        {
            try
            {
                if (Disabled)
                {
                    return;
                }

                Messager.LogDebug(@"[WIFISERVICE]", "WifiScanner: start scanning");
                // The flag is set first so the completion handler keeps requesting follow-up
                // scans.
                scanning = true;
                mManager.StartScan();
            }
            catch (Exception ex)
            {
                Messager.LogError(@"[WIFISERVICE]", $" WifiScanner failed to start scan. Reason: {ex.Message} // {ex.StackTrace}");
            }
        }
        public void StopScan()
        {
            if (Disabled)
            {
                return;
            }
            Messager.LogDebug(@"[WIFISERVICE]", "WifiScanner: stop scanning");
            // A scan already requested still delivers its results and they are reported, but the
            // loop then ends at its flag check.
            scanning = false;
        }

        /// <summary>
        /// Because this is async void, the handler catches every exception itself.
        /// </summary>
        private async void WiFiReceiver_OnScanCompleted(object sender, EventArgs e)
        {
            try
            {
                var accessPoints = new List<WiFiModel>();

                foreach (var scanResult in mManager.ScanResults)
                {
                    accessPoints.Add(new WiFiModel(scanResult.Bssid)
                    {
                        Ssid = ElvaTo.Core.Misc.TryGet(scanResult, x => x.Ssid, "Unknown SSID"),
                        OperatorFriendlyName = ElvaTo.Core.Misc.TryGet(scanResult, x => x.OperatorFriendlyName.ToString(), "unknown"),
                        ChannelWidth = ElvaTo.Core.Misc.TryGet(scanResult, x => x.ChannelWidth, 0),
                        Frequency = ElvaTo.Core.Misc.TryGet(scanResult, x => x.Frequency, 0),
                        Distance = 100 + (ElvaTo.Core.Misc.TryGet(scanResult, x => x.Level, 0) / 1000d) // + since RSSI is 'negative'
                    });
                }

                Messager.LogTrace(@"[WIFISERVICE]", $@"WiFiReceiver_OnScanCompleted: {accessPoints.Count} access points found.");

                // An empty result is not reported, but the loop still schedules the next scan.
                if (accessPoints.Count > 0)
                {
                    mEnvironment?.ScheduleTagsDetected(accessPoints);
                }

                accessPoints.Clear();

                // The check runs both before and after the delay, so StopScan or Destroy during
                // the wait prevents the next scan.
                if (!scanning || Disabled)
                {
                    return;
                }

                await Task.Delay(TimeSpan.FromMilliseconds(AppConfiguration.Config.WifiScanInterval));

                if (!scanning || Disabled)
                {
                    return;
                }

                mManager.StartScan();
            }
            catch (Exception ex)
            {
                Messager.LogWarn(@"[WIFISERVICE]", $" WiFiReceiver_OnScanCompleted failed: {ex.Message} // {ex.StackTrace}");
            }
        }

        public void Destroy()
        {
            try
            {
                Messager.LogDebug(@"[WIFISERVICE]", "Destroying WifiScanner...");

                StopScan();

                // Errors here, including any from unregistering, are logged by the catch instead
                // of being thrown.
                mContext?.UnregisterReceiver(mReceiver);

                if (mReceiver != null)
                {
                    mReceiver.OnScanCompleted -= WiFiReceiver_OnScanCompleted;
                    mReceiver.Dispose();
                }

                Messager.LogInfo(@"[WIFISERVICE]", $"WifiScanner destroyed");
            }
            catch (Exception ex)
            {
                Messager.LogError(@"[WIFISERVICE]", $" WifiScanner destroy failed: {ex.Message} // {ex.StackTrace}");
            }
        }

        public void Dispose()
        {
            Destroy();
        }
    }
}
