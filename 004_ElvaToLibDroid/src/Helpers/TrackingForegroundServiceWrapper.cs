/*
 * Hosts the tracking worker in a location-type foreground service and runs GPS updates, beacon
 * ranging and a Wi-Fi scanner beside it. OnCreate starts these sources and subscribes to app sleep
 * and resume messages. Those messages switch the beacon and Wi-Fi sources into or out of
 * background mode, and a sleep the worker refuses stops the service. Changes to the known tags
 * restart beacon ranging. OnDestroy removes the subscriptions and releases each source.
 */
using System;
using ElvaTo.Garlatia.Dependencies;
using Android.App;
using Xamarin.Forms;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Interfaces;
using ElvaTo.Interfaces.Positioning;
using ElvaTo.Lib.Droid.Dependencies;

namespace ElvaTo.Lib.Droid.Helpers
{
    [Service(ForegroundServiceType = global::Android.Content.PM.ForegroundService.TypeLocation, Enabled = true, Exported = false, Icon = "@drawable/icon")]
    public class TrackingForegroundServiceWrapper : NativeForegroundServiceBase<ElvaTo.Services.TrackingService>
    {
        GpsLocatorService gpsService;
        IBeaconService beaconService;
        WifiScanner wifiService;
        protected readonly object reference = new();

        /// <summary>
        /// A channel of its own, so its notification settings are kept apart from the base default.
        /// </summary>
        protected override string CHANNEL_ID => "Geolocation";
        protected override string CHANNEL_NAME => ElvaTo.Resources.AppResources.TitleGeoLocationChannel;

        public override void OnCreate()
        {
            Messager.LogDebug("[LOCATING]", "TrackingForegroundServiceWrapper > OnCreate called");

            // Base OnCreate runs first so the notification manager and this channel exist before
            // anything is posted.
            base.OnCreate();

            // The result may be null; it is null-checked here and in OnDestroy.
            gpsService = Kernel.Get<GpsLocatorService>(false);
            gpsService?.RequestUpdates();    // shoud call before beacon initialization cause of the internal implementation

            beaconService = new BeaconService();
            beaconService?.InitializeService();
            Kernel.InitializeDependency(beaconService);
            beaconService.StartGeneralRanging();

            wifiService = new WifiScanner(this);

            if(Singleton<GarlatiaKnownTagsStorage>.Instance != null)
                Singleton<GarlatiaKnownTagsStorage>.Instance.KnownTagsChanged += Garlatia_KnownTagsChanged;

            // The lock keeps subscribing and the unsubscribing in OnDestroy from overlapping.
            // Reference is the subscriber key, and messages are accepted only from
            // App.AppReference.
            lock (reference)
            {
                MessagingCenter.Subscribe<object>(reference, "AppSleep", x => OnSleep(), App.AppReference);
                MessagingCenter.Subscribe<object>(reference, "AppResume", x => OnResume(), App.AppReference);
            }
        }

        void OnResume()
        {
            Messager.LogDebug("[LOCATING]", "TrackingForegroundServiceWrapper > OnResume called");

            if (beaconService != null)
                beaconService.BackgroundMode = false;

            if (wifiService != null)
                wifiService.BackgroundMode = false;
        }

        void OnSleep()
        {
            Messager.LogDebug("[LOCATING]", "TrackingForegroundServiceWrapper > OnSleep called");

            if (beaconService != null)
                beaconService.BackgroundMode = true;

            if (wifiService != null)
                wifiService.BackgroundMode = true;

            // The background flags are set before the worker is asked to sleep; if the worker
            // declines, the whole service stops.
            if (!Instance.TryPutOnSleep())
                StopService();
        }


        public override void OnDestroy()
        {
            Messager.LogDebug("[LOCATING]", "TrackingForegroundServiceWrapper > OnDestroy called");

            // Base OnDestroy stops the worker and removes the notification before the sources
            // below are released.
            base.OnDestroy();

            lock (reference)
            {
                // Keeps later sleep or resume messages from reaching this destroyed service.
                MessagingCenter.Unsubscribe<object>(reference, "AppSleep");
                MessagingCenter.Unsubscribe<object>(reference, "AppResume");
            }

            if (Singleton<GarlatiaKnownTagsStorage>.Instance != null)
                Singleton<GarlatiaKnownTagsStorage>.Instance.KnownTagsChanged -= Garlatia_KnownTagsChanged;

            if (gpsService != null)
            {
                gpsService.RemoveUpdates();
                gpsService.Dispose();
                gpsService = null;
            }

            if (beaconService != null)
            {
                beaconService.Destroy();
                (beaconService as IDisposable)?.Dispose();
                beaconService = null;
            }

            if (wifiService != null)
            {
                wifiService.Dispose();
                wifiService = null;
            }
        }

        void Garlatia_KnownTagsChanged(object sender, EventArgs e)
        {
            // Any change to the known tags restarts general ranging on the current beacon service,
            // if there is one.
            beaconService?.StartGeneralRanging();
        }
    }
}
