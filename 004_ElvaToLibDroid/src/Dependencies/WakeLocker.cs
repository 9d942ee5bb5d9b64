/*
 * Holds an Android Wi-Fi lock and a CPU wake lock, and asks the user to exempt the app from
 * battery optimisations. Each lock is created on its first acquire, is not reference counted, and
 * is released and dropped on release or Dispose. Acquire failures are logged, not thrown. When the
 * battery-optimisation query throws, a flag is cleared so that RequestIgnoreBatteryOptimisations
 * returns early; any read of IsIgnoringBatteryOptimisations sets the flag back to true before
 * querying.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Net.Shared.Helpers;
using ElvaTo.Core;
using ElvaTo.Interfaces;
using ElvaTo.Resources;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class WakeLocker : IWakeLocker, IDisposable
    {
        /// <summary>
        /// GetSystemService results may be null, and the acquire methods check for that before use.
        /// </summary>
        private readonly WifiManager mWifiManager;
        private readonly PowerManager mPowerManager;

        private WifiManager.WifiLock wifiLock;
        private PowerManager.WakeLock wakeLock;

        /// <summary>
        /// The tags are kept only so the release methods can log them.
        /// </summary>
        private string mWifiTag;
        private string mWakeTag;

        private bool _ignoringBatteryOptimisationsEnabled = true;

        public WakeLocker()
        {
            mWifiManager = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
            mPowerManager = (PowerManager)Application.Context.GetSystemService(Context.PowerService);
        }
        public void AquireWifiLock()
        {
            AquireWifiLock(WifiMode.Full, "elvato_wifi_lock");
        }
        /// <summary>
        /// Mode and tag take effect only when the lock is created. A later call with other values
        /// reuses the existing lock, but it still overwrites mWifiTag, so the release log shows the
        /// latest tag.
        /// </summary>
        public void AquireWifiLock(WifiMode mode, string tag)
        {
            try
            {
                mWifiTag = tag;
                Messager.LogDebug(@"[WAKELOCKER]", $"AquireWifiLock called mode={mode} tag={tag}");

                if (mWifiManager == null)
                {
                    return;
                }

                if (wifiLock == null)
                {
                    wifiLock = mWifiManager.CreateWifiLock(mode, tag);
                    // Without reference counting, several Acquire calls are all undone by one
                    // Release.
                    wifiLock.SetReferenceCounted(false);

                    Messager.LogDebug(@"[WAKELOCKER]", $"AquireWifiLock. Lock created mode={mode} tag={tag}");
                }

                // Every call acquires again; the lock is not reference counted, so one Release
                // undoes several acquires.
                wifiLock.Acquire();

                Messager.LogDebug(@"[WAKELOCKER]", $"AquireWifiLock. Lock acquired mode={mode} tag={tag}");
            }
            catch (Exception ex)
            {
                Messager.LogWarn(@"[WAKELOCKER]", $" AquireWifiLock. Lock acquire mode={mode} tag={tag} failed: {ex.Message}");
            }
        }
        public void AquireWakeLock()
        {
            AquireWakeLock(WakeLockFlags.Partial, "elvato_wake_lock");
        }
        /// <summary>
        /// The Partial default keeps the CPU running while the screen may turn off. As with the
        /// Wi-Fi lock, mode and tag apply only when the lock is created.
        /// </summary>
        public void AquireWakeLock(WakeLockFlags mode, string tag)
        {
            try
            {
                mWakeTag = tag;

                Messager.LogDebug(@"[WAKELOCKER]", $"AquireWakeLock called mode={mode} tag={tag}");

                if (mPowerManager == null)
                {
                    return;
                }

                if (wakeLock == null)
                {
                    wakeLock = mPowerManager.NewWakeLock(mode, tag);
                    wakeLock.SetReferenceCounted(false);

                    Messager.LogDebug(@"[WAKELOCKER]", $"AquireWakeLock. Lock created mode={mode} tag={tag}");
                }

                wakeLock.Acquire();

                Messager.LogDebug(@"[WAKELOCKER]", $"AquireWakeLock. Lock acquired mode={mode} tag={tag}");
            }
            catch (Exception ex)
            {
                Messager.LogWarn(@"[WAKELOCKER]", $" AquireWakeLock. Lock acquire mode={mode} tag={tag} failed: {ex.Message}");
            }
        }
        public void ReleaseWifiLock()
        {
            Messager.LogDebug(@"[WAKELOCKER]", $"ReleaseWifiLock called tag={mWifiTag}");

            // The field is set to null after Release, so the next acquire builds a new lock with
            // the mode and tag passed then.
            wifiLock?.Release();
            wifiLock = null;

            Messager.LogDebug(@"[WAKELOCKER]", $"ReleaseWifiLock. Lock released tag={mWifiTag}");
        }
        public void ReleaseWakeLock()
        {
            Messager.LogDebug(@"[WAKELOCKER]", $"ReleaseWakeLock called tag={mWakeTag}");

            wakeLock?.Release();
            wakeLock = null;

            Messager.LogDebug(@"[WAKELOCKER]", $"ReleaseWakeLock. Lock released tag={mWakeTag}");
        }
        /// <summary>
        /// Returns false when the PowerManager is missing or the query throws. Reading this
        /// property also changes the request flag.
        /// </summary>
        public bool IsIgnoringBatteryOptimisations
        {
            get
            {
                try
                {
                    _ignoringBatteryOptimisationsEnabled = true;
                    return mPowerManager != null && mPowerManager.IsIgnoringBatteryOptimizations(Application.Context.PackageName);
                }
                catch (Exception ex)
                {
                    _ignoringBatteryOptimisationsEnabled = false;
                    Messager.LogWarn(@"[WAKELOCKER]", $"IsIgnoringBatteryOptimisations. Unhandled error={ex.Message}");
                }

                return false;
            }
        }
        public async Task RequestIgnoreBatteryOptimisations()
        {
            try
            {
                // Once a query has thrown, requests stop here until a later read of the property
                // resets the flag.
                if (mPowerManager == null || !_ignoringBatteryOptimisationsEnabled)
                {
                    return;
                }

                // Battery-optimisation exemptions exist from Android M onward, so older versions
                // skip the prompt.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    var whitelisted = IsIgnoringBatteryOptimisations;

                    Messager.LogDebug(@"[WAKELOCKER]", $"RequestIgnoreBatteryOptimisations. Application is whitelisted = {whitelisted}");

                    if (!whitelisted)
                    {
                        // DisplayAlert returns true for the accept button (OK) and false for the
                        // cancel button (Ignore).
                        bool confirmed = await Xamarin.Forms.Application.Current.MainPage
                            .DisplayAlert(AppResources.TitleWarning,
                                Net.Shared.Helpers.Misc.TryFormat(AppResources.QuestionRequestIgnoringBatteryOptimisations, Application.Context.PackageName),
                                AppResources.ButtonOK,
                                AppResources.ButtonIgnore);

                        if (confirmed)
                        {
                            Messager.LogDebug(@"[WAKELOCKER]", $"RequestIgnoreBatteryOptimisations. Prompt the user to disable battery optimization");

                            Intent intent = new Intent();
                            // Opens the system list of battery-optimisation settings; NewTask is
                            // needed because it is started from the application context.
                            intent.SetAction(@"android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS");
                            intent.AddFlags(ActivityFlags.NewTask);
                            
                            (Application.Context as Activity)?.FinishAffinity();

                            Application.Context.StartActivity(intent);
                        }
                        else
                        {
                            // Declining the prompt clears PreventSleeping in the configuration.
                            AppConfiguration.Config.PreventSleeping = false;
                        }
                    }
                }
            }
            catch (Exception wex)
            {
                Messager.LogWarn(@"[WAKELOCKER]", $" RequestIgnoreBatteryOptimisations failed: {wex.Message}");
            }
        }

        /// <summary>
        /// A second call finds both lock fields null and only writes the log lines.
        /// </summary>
        public void Dispose()
        {
            ReleaseWifiLock();

            ReleaseWakeLock();
        }
    }
}
