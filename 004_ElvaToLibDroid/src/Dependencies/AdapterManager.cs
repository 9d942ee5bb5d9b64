/*
 * Tracks whether each positioning input on the device is usable, using shared static Adapter
 * objects whose Enabled values other code can read. RefreshAdapterState checks the beacon service,
 * NFC, Wi-Fi, camera, GPS and microphone in turn and writes the result into each adapter, then
 * logs a summary. GetAvailableAdapters lists five of the six adapters and omits the microphone, so
 * the microphone is refreshed but never appears in the summary log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Net.Shared.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Interfaces.Positioning;
using ElvaTo.Models;
using ElvaTo.Resources;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class AdapterManager : IAdapterManager
    {
        /// <summary>
        /// Static fields, so every AdapterManager instance and every caller sees the same Adapter
        /// objects and the same Enabled values.
        /// </summary>
        public static Adapter BLEAdapter = new Adapter(AppResources.LabelBLE, "bletag.png");
        public static Adapter NFCAdapter = new Adapter(AppResources.LabelNFC, "nfctag.png");
        public static Adapter WifiAdapter = new Adapter(AppResources.LabelWiFi, "wifi.png");
        public static Adapter QRCodeAdapter = new Adapter(AppResources.LabelQR, "qrtag.png");
        public static Adapter GPSAdapter = new Adapter(AppResources.LabelGPS, "gpstag.png");
        public static Adapter MicrophoneAdapter = new Adapter(AppResources.LabelMicro, "microphone.png");

        /// <summary>
        /// Yields in a fixed order: GPS, Wi-Fi, BLE, QR code, NFC.
        /// </summary>
        public IEnumerable<Adapter> GetAvailableAdapters()
        {
            yield return GPSAdapter;
            yield return WifiAdapter;
            yield return BLEAdapter;
            yield return QRCodeAdapter;
            yield return NFCAdapter;
        }

        /// <summary>
        /// Each adapter is updated in sequence. If a step throws, the adapters set before it keep
        /// their new values, the later ones keep their previous values, and the error is only
        /// logged as a warning.
        /// </summary>
        public void RefreshAdapterState()
        {
            try
            {
                var beacon = Net.Shared.Kernel.Get<IBeaconService>(false);
                // A missing beacon service counts as disabled rather than causing an error.
                bool bleEnabled = beacon?.IsWorking ?? false;
                BLEAdapter.Enabled.Value = bleEnabled;

                NFCAdapter.Enabled.Value = NfcService.IsWorking;

                var wifiManager = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
                bool wifiEnabled = wifiManager != null && wifiManager.IsWifiEnabled;
                WifiAdapter.Enabled.Value = wifiEnabled;

                bool cameraEnabled = Application.Context.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCamera);
                // The QR adapter is enabled only if the device has a camera and camera permission
                // is granted.
                cameraEnabled &= Application.Context.CheckSelfPermission(Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted;
                QRCodeAdapter.Enabled.Value = cameraEnabled;

                bool gpsEnabled = Garlatia.Dependencies.GpsLocatorService.IsWorking;
                GPSAdapter.Enabled.Value = gpsEnabled;

                bool microphoneEnabled = Application.Context.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureMicrophone);
                microphoneEnabled &= Application.Context.CheckSelfPermission(Android.Manifest.Permission.RecordAudio) == Android.Content.PM.Permission.Granted;
                MicrophoneAdapter.Enabled.Value = microphoneEnabled;
                var msg = string.Join("; ", GetAvailableAdapters()?.Select(q => $"{q.Name}={q.Enabled.Value}") ?? Enumerable.Empty<string>());
                Messager.LogTrace("[ADAPTERS]", $"AdapterManager refresh adapters state: {msg}");
            }
            catch (Exception e)
            {
                Messager.LogWarn("[ADAPTERS]", $"AdapterManager refresh adapters state issue: {e.Message}");
            }
        }
    }


}
