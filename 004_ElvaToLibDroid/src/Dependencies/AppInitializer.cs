/*
 * Performs the Android-side startup of the app. It records the installed package's version name,
 * then hands platform-specific service factories to AppContext. Optional alarming, location and
 * messaging services are started only when the matching configuration flag is set. InitializeApp
 * calls InitializeAppVersion first, so the version name is already stored before any AppContext
 * initialization runs.
 */
using System;
using ElvaTo.Core;
using ElvaTo.Dependencies;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.WebClient;
using Xamarin.Essentials;
using Environment = System.Environment;

using ElvaTo.Logging.Interfaces;
using Net.Shared.Interfaces;
using ElvaTo.Lib.Droid.Helpers;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class AppInitializer : IAppInitializer, IDisposable
    {
        /// <summary>
        /// Reads the version name of the running package and stores it in the shared configuration.
        /// </summary>
        public void InitializeAppVersion()
        {
            try
            {
                var appId = Android.App.Application.Context.ApplicationContext.PackageName;
                var pm = Android.App.Application.Context.ApplicationContext.PackageManager;
                Android.Content.PM.PackageInfo pInfo;
                // From Android 13 (Tiramisu), the overload that takes a PackageInfoFlags object is
                // used. Older versions fall back to the overload with default flags.
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu)
                    pInfo = pm.GetPackageInfo(appId, Android.Content.PM.PackageManager.PackageInfoFlags.Of(0));
                else
                    pInfo = pm.GetPackageInfo(appId, default(Android.Content.PM.PackageInfoFlags));
                AppConfiguration.Config.VersionName = pInfo.VersionName;
            }
            catch (Exception ex)
            {
                Net.Shared.Helpers.Messager.LogError("[MAINAPP]", ex, "Unable to get the app version name");
                // If the lookup fails, a fixed fallback string is stored so the version name is
                // never left unset.
                AppConfiguration.Config.VersionName = "1.0.0-unknown";
            }
        }

        public void InitializeApp()
        {
            InitializeAppVersion();

            // The file service and logger are set up before the base services that follow.
            AppContext.InitalizeFileServiceAndLogger(
                () => new FileService(),
                () => new NLogManager()
            );

            // Each argument is a factory lambda, so AppContext decides when each platform service
            // is actually created.
            AppContext.InitializeAppBase(() => new WakeLocker(),
                                         () => new ModernHttpMessageHandlerFactory(),
                                         () => new SQLiteClient(),
                                         () => new Accounts.AccountsPlatformService().AccountsService,
                                         () => new AuthNotificationClient(),
                                         () => new AudioService(), () => new Localize(), () => new HashService(), () => new ManagedConfigurationProvider());

            if (AppConfiguration.Config.UsesAlarmingServices)
                AppContext.InitializeAlarmingServices(new AlarmNotificationClient());

            if (AppConfiguration.Config.UsesLocationsServices)
                AppContext.InitializeLocationServices();

            if (AppConfiguration.Config.UsesMessagingServices)
                AppContext.InitializeMessagingServices(() => new MessagingNotificationClient());
        }

        public void Dispose()
        {
        }
    }
}
