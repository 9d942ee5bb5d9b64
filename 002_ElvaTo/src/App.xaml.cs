/*
 * Sets up the Xamarin.Forms application and keeps shared app state in step with the platform
 * lifecycle. Each constructor links the instance to a caller-derived ID in AppContext, sets up
 * theme, culture and colors, and chooses the first page. The fuller constructor also sets JSON
 * defaults and image loading, and may show a terms page first. OnStart and OnResume switch polling
 * to foreground intervals, rebuild AppContext services from DependencyService and broadcast
 * "AppResume". OnSleep switches to background intervals, may take wake and Wi-Fi locks that
 * OnResume releases, and broadcasts "AppSleep".
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

using ElvaTo.Accounts.Accounts;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.ApplicationMenu;
using ElvaTo.Core;
using ElvaTo.Interfaces;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Helpers;
using ElvaTo.About;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.WebClient;
using Net.Shared;
using Net.Shared.Interfaces;
using Net.Shared.Helpers;
using global::Messaging.Shared.Interfaces;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;
using Xamarin.Essentials;

namespace ElvaTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Single sender object for every lifecycle message, so subscribers can filter "AppResume"
        /// and "AppSleep" by this source.
        /// </summary>
        public static readonly object AppReference = new object ();
        /// <summary>
        /// True after start or resume, false after sleep; static so other code can read it without
        /// an App instance.
        /// </summary>
        public static bool IsInForeground { get; set; } = true;
        /// <summary>
        /// Hash of the caller object; Destroy must recompute it from the same caller so RemoveLink
        /// matches this AddLink.
        /// </summary>
        private readonly int _appID;

        /// <summary>
        /// Taken from MainPage once the menu or server list is installed; while the terms page is
        /// shown it is not set until Accepted fires.
        /// </summary>
        static public INavigation Navigation;

        public App (object caller, string title, ApplicationPages pages, ApplicationPages startPage)
        {
            // Only a Dark theme gives false; Light or Unspecified both count as light.
            AppConfiguration.Config.IsLightTheme = Application.Current.RequestedTheme != OSAppTheme.Dark;

            _appID = caller.GetHashCode ();
            AsyncHelper.InitMainThread ();

            // Becomes the default for JsonConvert calls made without explicit settings: property
            // names are camelCased and enums are written as their names rather than numbers.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver (),
                Converters = { new StringEnumConverter () }
            };

            AppContext.AddLink (_appID);

            ElvaTo.Helpers.Localize.InitCurrentCulture ();
            FFImageLoading.ImageService.Instance.Initialize (new FFImageLoading.Config.Configuration {
                ClearMemoryCacheOnOutOfMemory = true,
                Logger = new ElvaTo.Lib.Droid.Helpers.ImageMiniLogger ()
            });

            // The assignment gives the app a fresh, empty resource dictionary, and that same
            // dictionary is handed to InitColors to fill.
            AppHexColors.InitColors(Resources = new ResourceDictionary());

            // The terms page appears only if it exists and has not been accepted yet; otherwise
            // the menu is shown at once.
            if (GCUPage.GCUExists && !AppConfiguration.Config.IsGCUAccepted)
            {
                // GCU to be accepted
                var gcu = new GCUPage(true);
                // On acceptance the terms page is replaced by the menu, and Navigation is captured
                // from the new page.
                gcu.Accepted += (sender, args) =>
                {
                    MainPage = new MenuPageMultiservers(title, pages, startPage);
                    Navigation = MainPage.Navigation;
                };

                MainPage = gcu;
            }
            else
            {
                // GCU accepted already
                MainPage = new MenuPageMultiservers (title, pages, startPage);
                Navigation = MainPage.Navigation;
            }
        }

        /// <summary>
        /// Shorter setup: no JSON defaults, image service or terms check; it starts on the server
        /// list inside a navigation page.
        /// </summary>
        public App (object caller, string title, ApplicationPages page)
        {
            AppConfiguration.Config.IsLightTheme = Application.Current.RequestedTheme != OSAppTheme.Dark;

            _appID = caller.GetHashCode ();
            AsyncHelper.InitMainThread ();
            AppContext.AddLink (_appID);

            ElvaTo.Helpers.Localize.InitCurrentCulture ();

            AppHexColors.InitColors(Resources = new ResourceDictionary());

            MainPage = new SvNavigationPage (new ServersListPage () { Title = title }) { Title = title };

            Navigation = MainPage.Navigation;
        }

        protected override void OnStart ()
        {
            // Re-adds the same ID that the constructor linked.
            AppContext.AddLink (_appID);
            IsInForeground = true;

            // Foreground intervals are restored here and in OnResume, undoing the background
            // values set in OnSleep.
            AppConfiguration.Config.MessagePollingInterval = AppConfiguration.Config.MessageForegroundPollingInterval;
            AppConfiguration.Config.TrackingPollingInterval = AppConfiguration.Config.TrackingForegroundPollingInterval;
            AppConfiguration.Config.AlarmsPollingInterval = AppConfiguration.Config.AlarmsForegroundPollingInterval;
            AppConfiguration.Config.IsLightTheme = Application.Current.RequestedTheme != OSAppTheme.Dark;

            // Runs on every start and resume, so AppContext services are set up again each time
            // the app returns to the foreground.
            InitAppContextWithDependencyService();

            // Sent only after services are initialized, so subscribers can use them.
            MessagingCenter.Send(AppReference, "AppResume");
        }

        protected override void OnResume()
        {
            IsInForeground = true;

            AppConfiguration.Config.MessagePollingInterval = AppConfiguration.Config.MessageForegroundPollingInterval;
            AppConfiguration.Config.TrackingPollingInterval = AppConfiguration.Config.TrackingForegroundPollingInterval;
            AppConfiguration.Config.AlarmsPollingInterval = AppConfiguration.Config.AlarmsForegroundPollingInterval;
            AppConfiguration.Config.IsLightTheme = Application.Current.RequestedTheme != OSAppTheme.Dark;

            InitAppContextWithDependencyService();

            // The result may be null, hence the null-conditional calls; these release locks that
            // OnSleep may have acquired.
            var wakeLocker = Kernel.Get<IWakeLocker>(false);
            wakeLocker?.ReleaseWifiLock ();
            wakeLocker?.ReleaseWakeLock ();

            MessagingCenter.Send(AppReference, "AppResume");
        }

        private void InitAppContextWithDependencyService()
        {
            DependencyService.Get<IAppInitializer> ()?.InitializeAppVersion ();

            // Services are passed as lambdas, so each DependencyService lookup happens only when
            // AppContext invokes the factory.
            AppContext.InitalizeFileServiceAndLogger (() => DependencyService.Get<IFileService> (), () => DependencyService.Get<ILogManager> ());
            AppContext.InitializeAppBase (() => DependencyService.Get<IWakeLocker> (), () => DependencyService.Get<IHttpMessageHandlerFactory> (), () => DependencyService.Get<ISQLite> (), () => DependencyService.Get<IAccountsPlatformService> ().AccountsService, () => DependencyService.Get<IAuthNotificationClient> (), () => DependencyService.Get<IAudioService> (), () => DependencyService.Get<ILocalize> (), () => DependencyService.Get<IHashService> (), () => DependencyService.Get<IManagedConfigurationProvider> ());

            // Optional service groups are turned on by configuration flags; the alarming client is
            // resolved right away, while messaging gets a factory.
            if (AppConfiguration.Config.UsesAlarmingServices)
            {
                AppContext.InitializeAlarmingServices (DependencyService.Get<IAlarmNotificationClient> ());
            }
            if (AppConfiguration.Config.UsesLocationsServices)
            {
                AppContext.InitializeLocationServices ();
            }
            if (AppConfiguration.Config.UsesMessagingServices)
            {
                AppContext.InitializeMessagingServices (() => DependencyService.Get<IMessagingNotificationClient> ());
            }
        }

        protected override void OnSleep()
        {
            IsInForeground = false;

            AppConfiguration.Config.MessagePollingInterval = AppConfiguration.Config.MessageBackgroundPollingInterval;
            AppConfiguration.Config.TrackingPollingInterval = AppConfiguration.Config.TrackingBackgroundPollingInterval;
            AppConfiguration.Config.AlarmsPollingInterval = AppConfiguration.Config.AlarmsBackgroundPollingInterval;

            // AppContext is put to sleep before any locks are taken.
            AppContext.Sleep ();
            // Locks are taken only when PreventSleeping is set, yet OnResume releases them either
            // way.
            if (AppConfiguration.Config.PreventSleeping)
            {
                var wakeLocker = Kernel.Get<IWakeLocker>(false);
                wakeLocker?.AquireWifiLock ();
                wakeLocker?.AquireWakeLock ();
            }

            MessagingCenter.Send (AppReference, "AppSleep");
        }

        /// <summary>
        /// Pass the same caller given to the constructor, otherwise the hash will not match the
        /// linked ID.
        /// </summary>
        public static void Destroy(object caller)
        {
            AppContext.RemoveLink (caller.GetHashCode ());
        }

        /// <summary>
        /// Each call builds a new proxy page.
        /// </summary>
        public static FormsProxyPage GetFormsMainPage ()
        {
            return new FormsProxyPage ();
        }
    }
}
