/*
 * Hosts the Xamarin.Forms app and starts the background and foreground services it relies on,
 * accepting NFC text tags as launch intents. OnCreate initializes the UI libraries, applies static
 * app configuration through InitAppParameters, then loads the App while CreateServices checks
 * permissions in parallel. StartServices is static and shared by OnCreate, OnResume and the boot
 * receiver. A static flag keeps overlapping calls from running at once. The NFC and audio services
 * are created in OnCreate, resumed and paused with the activity, and disposed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Messaging.Shared.Interfaces;
using Net.Shared.Helpers;
using Net.Shared.Property;
using Plugin.CurrentActivity;
using ElvaTo;
using ElvaTo.ApplicationMenu;
using ElvaTo.Core;
using ElvaTo.Core.EventArg;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Lib.Droid.Dependencies;
using ElvaTo.Lib.Droid.Helpers;
using static ElvaTo.Lib.Droid.Helpers.Permissions;
using ElvaTo.Lib.Droid.Push;
using ElvaTo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AppContext = ElvaTo.AppContext;
using Exception = System.Exception;
using Messager = Net.Shared.Helpers.Messager;
using Misc = ElvaTo.Lib.Droid.Helpers.Misc;
using Permissions = Xamarin.Essentials.Permissions;

namespace Garlatia.Droid
{
    [Activity(Label = "@string/appName",
        Icon = "@drawable/icon",
        RoundIcon = "@drawable/splash",
        Theme = "@style/Theme.Splash",
        MainLauncher = true,
        LaunchMode = LaunchMode.SingleInstance,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        WindowSoftInputMode = SoftInput.AdjustPan,
        Exported = true)]
    [IntentFilter(new[] { "android.nfc.action.NDEF_DISCOVERED" },
        Categories = new[] { "android.intent.category.DEFAULT" },
        DataMimeType = "text/plain")]
    public class MainActivity : SvAppCombatActivity
    {
        private NfcService _nfcService;
        private IAudioService _audioService;
        // Static and volatile because StartServices is static and can be entered from several
        // callers; while true, later calls return at once instead of stacking permission prompts.
        private static volatile bool _askingPermissions;

        protected override void OnCreate(Bundle bundle)
        {
            // These layout resources must be set before base.OnCreate, because the Forms AppCompat
            // activity inflates its toolbar and tabs during that call.
            FormsAppCompatActivity.ToolbarResource = ElvaTo.Lib.Droid.Resource.Layout.toolbar;
            FormsAppCompatActivity.TabLayoutResource = ElvaTo.Lib.Droid.Resource.Layout.tabs;

            // Applied before base.OnCreate to replace the splash theme declared on the activity.
            SetTheme(ElvaTo.Lib.Droid.Resource.Style.SvTheme);

            base.OnCreate(bundle);

            Android.Util.Log.Debug("[MainActivity]", "OnCreate.");
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            // Every platform and renderer init runs before LoadApplication so that pages built by
            // App can use these libraries.
            Xamarin.Essentials.Platform.Init(this, bundle);
            Forms.Init(this, bundle);
            OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer.Init();
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            FFImageLoading.Forms.Platform.CachedImageRenderer.InitImageViewHandler();
            CarouselView.FormsPlugin.Droid.CarouselViewRenderer.Init();

            // Custom application init
            InitAppParameters(DependencyService.Get<IAppInitializer>());

            FirebasePushNotificationManager.Initialize(true);

            // CreateServices is async void and is not awaited, so LoadApplication proceeds while
            // its permission prompts are still pending.
            CreateServices();

            LoadApplication(new App(this, Misc.GetAppName(),
                ApplicationPages.AlarmingInbox | ApplicationPages.Messages | ApplicationPages.Garlatia | ApplicationPages.Servers | ApplicationPages.Configuration | ApplicationPages.About,
                ApplicationPages.Garlatia));

            // Passes the launching Intent so a notification that opened the app can be handled.
            NotificationClient.Init(GetType(), Intent);
        }

        // Exceptions are caught here because an async void method has no caller that could observe
        // them.
        private async void CreateServices()
        {
            try
            {
                _nfcService = new NfcService(this);
                _audioService = DependencyService.Get<IAudioService>();

                await AppContext.PermissionsCheck<Permissions.StorageRead>();
                await AppContext.PermissionsCheck<Permissions.StorageWrite>();
                await StartServices(this, false);
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        // Static so the boot receiver can apply the same configuration without an activity
        // instance.
        public static void InitAppParameters(IAppInitializer initializer)
        {
            AppConfiguration.Config.ClientDisplayName = "SnapVue";
            AppConfiguration.Config.ClientID = "SnapVue";
            AppConfiguration.Config.ClientPrivateKey = "YOUR_CLIENT_PRIVATE_KEY";
            AppConfiguration.Config.AppCounter = AppConfiguration.AppCounters.Messaging;
            AppConfiguration.Config.UsesAlarmingServices = true;
            AppConfiguration.Config.UsesLocationsServices = true;
            AppConfiguration.Config.UsesMessagingServices = true;

            // All eight features begin with status false.
            AppContext.SupportedFeatures = new List<FeatureStatus>
            {
                new FeatureStatus(ServerHealthManager.Features.RegistryService, false),
                new FeatureStatus(ServerHealthManager.Features.GraphicalData, false),
                new FeatureStatus(ServerHealthManager.Features.HistoricalData, false),
                new FeatureStatus(ServerHealthManager.Features.Alarming, false),
                new FeatureStatus(ServerHealthManager.Features.RealTimeData, false),
                new FeatureStatus(ServerHealthManager.Features.Messaging, false),
                new FeatureStatus(ServerHealthManager.Features.Geolocation, false),
                new FeatureStatus(ServerHealthManager.Features.Tracking, false)
            };

            // Runs after the fields above are set, so the initializer sees this configuration.
            initializer.InitializeApp();
        }

        // Returns early if notification permission is missing, and then starts no services at all.
        // Messaging and alarm services start before the location check, so denying location only
        // skips the tracking foreground service.
        public static async Task StartServices(Context context, bool onBoot)
        {
            // Check and set are separate steps, so this flag only guards against calls that arrive
            // after another call has set it.
            if (_askingPermissions) return;

            try
            {
                _askingPermissions = true;
                // Set before any service starts so the helper knows which activity the services
                // should refer to.
                BackgroundServiceHelper.MainActivityType = typeof(MainActivity);

                if (!await AppContext.PermissionsCheck<Notifications>())
                {
                    Android.Util.Log.Warn("[SV][WARNING]", "Start Services Failed: Notification permissions missing");
                    return;
                }

                var serviceBundle = BackgroundServiceHelper.WrapClientInfo();

                BackgroundServiceHelper.StartService(context, typeof(MessagingBackgroundServiceWrapper), serviceBundle);
                BackgroundServiceHelper.StartService(context, typeof(MessagingDataUploadServiceWrapper), serviceBundle);
                BackgroundServiceHelper.StartService(context, typeof(MessagingDataBackgroundServiceWrapper), serviceBundle);

                // With onBoot true and AlarmNotificationsOnBoot false, the condition is false or
                // false, so the alarm service is skipped; when called from the activity, onBoot is
                // false and the service always starts.
                if (!onBoot || AppConfiguration.Config.AlarmNotificationsOnBoot)
                    BackgroundServiceHelper.StartService(context, typeof(AlarmingBackgroundServiceWrapper), serviceBundle);

                if (!await AppContext.PermissionsCheck<Permissions.LocationWhenInUse>())
                {
                    Android.Util.Log.Warn("[SV][WARNING]", "Start Foreground Service Failed: Position permissions missing");
                    return;
                }

                BackgroundServiceHelper.StartForegroundService(context, typeof(TrackingForegroundServiceWrapper), serviceBundle);
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
            finally
            {
                // Reset in finally so both early returns and exceptions release the guard for the
                // next call, such as the next OnResume.
                _askingPermissions = false;
            }
        }

        void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            Android.Util.Log.Error("[SV][EXCEPTION]", $"Unhandled Exception Raised: {e.Exception.Message} // {e.Exception.StackTrace}");
        }

        // Drops the image memory cache and forces a full blocking collection at every trim level,
        // not only critical ones.
        public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
            FFImageLoading.ImageService.Instance.InvalidateMemoryCache();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            base.OnTrimMemory(level);
        }

        // The result is forwarded to each permission library so their pending requests can
        // complete; a library left out would never see its answer.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override async void OnResume()
        {
            base.OnResume();
            try
            {
                if (_nfcService != null)
                {
                    _nfcService.OnResume();
                    // Clearing Intent once NFC has consumed it stops the same tag intent from
                    // being handled again on the next resume.
                    if (_nfcService.ProcessIntent(Intent))
                        Intent = null;
                }

                _audioService?.Resume();

                DependencyService.Get<IAdapterManager>()?.RefreshAdapterState();
                Singleton<PushManager>.Instance.OnSubscribe(new PushSubscribeEventArgs(false)).SilentRun();

                // Runs on every resume, so services stopped or permissions granted while the app
                // was away are picked up here.
                await StartServices(this, false);
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            _nfcService?.OnPause();
            _audioService?.Pause();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Storing the new intent lets the next OnResume pass it to the NFC service, since a
            // SingleInstance activity receives later intents here rather than in a new instance.
            Intent = intent;
            NotificationClient.CheckNotificationClicked(intent);
        }

        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();

                if (_nfcService != null)
                {
                    _nfcService.Dispose();
                    _nfcService = null;
                }

                if (_audioService != null)
                {
                    ((IDisposable)_audioService).Dispose();
                    _audioService = null;
                }

                App.Destroy(this);
                // Removing the handler stops the static event from keeping this destroyed activity
                // reachable.
                AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }
    }
}
