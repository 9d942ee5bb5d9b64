/*
 * Starts and restarts the app's Android services and carries client configuration to them.
 * WrapClientInfo packs AppConfiguration.Config into a Bundle that callers pass as args to
 * StartService or StartForegroundService. A started service calls UnwrapClientInfo on the intent
 * it receives to rebuild the configuration. Both start methods post their work to the main thread,
 * so they return before anything is started. Each start first stops an instance reported under a
 * process id other than Misc.Pid. That check is done by the two IsWrong… methods.
 */
using Net.Shared.Helpers;
using System;
using ElvaTo.Core;
using Xamarin.Forms;

using Android.Content;
using Android.Runtime;
using Android.OS;
using Android.App;
using Java.Lang;

namespace ElvaTo.Lib.Droid.Helpers
{
    public static class BackgroundServiceHelper
    {
        /// <summary>
        /// Shared static slot; nothing in this class reads or writes it.
        /// </summary>
        public static Type MainActivityType = null;

        /// <summary>
        /// Action strings; ACTION_START_SERVICE is set on foreground starts, and
        /// ACTION_STOP_SERVICE on the intent used to stop a service before restarting it.
        /// </summary>
        public const string ACTION_START_SERVICE = "ElvaTo.action.START_SERVICE";
        public const string ACTION_STOP_SERVICE = "ElvaTo.action.STOP_SERVICE";
        public const string ACTION_MAIN_ACTIVITY = "ElvaTo.action.MAIN_ACTIVITY";

        /// <summary>
        /// Key names here must match those read in UnwrapClientInfo exactly. AppCounter is stored
        /// as the int value of its enum and cast back on the receiving side.
        /// </summary>
        public static Bundle WrapClientInfo()
        {
            var bundle = new Bundle();
            bundle.PutString("ClientName", AppConfiguration.Config.ClientDisplayName);
            bundle.PutString("ClientId", AppConfiguration.Config.ClientID);
            bundle.PutString("ClientPrivateKey", AppConfiguration.Config.ClientPrivateKey);

            bundle.PutBoolean("UsesAlarmingServices", AppConfiguration.Config.UsesAlarmingServices);
            bundle.PutBoolean("UsesLocationsServices", AppConfiguration.Config.UsesLocationsServices);
            bundle.PutBoolean("UsesMessagingServices", AppConfiguration.Config.UsesMessagingServices);

            bundle.PutString("DefaultAlias", AppConfiguration.Config.DefaultAlias);
            bundle.PutString("DefaultHostname", AppConfiguration.Config.DefaultHostname);
            bundle.PutInt("AppCounter", (int)AppConfiguration.Config.AppCounter);

            return bundle;
        }

        /// <summary>
        /// A null intent leaves the configuration untouched. A null string extra keeps the current
        /// value. For example, an intent carrying only ClientId "x" changes ClientID and nothing
        /// else among the strings.
        /// </summary>
        public static void UnwrapClientInfo(Intent intent)
        {
            if (intent == null)
                return;

            var alias = intent.GetStringExtra("DefaultAlias");
            var hostname = intent.GetStringExtra("DefaultHostname");

            var configName = intent.GetStringExtra("ClientName");
            var configId = intent.GetStringExtra("ClientId");
            var configPrivateKey = intent.GetStringExtra("ClientPrivateKey");

            // -1 marks an absent AppCounter extra, so that value can never be restored from an
            // intent.
            var appCounter = intent.GetIntExtra("AppCounter", -1);

            if (configName != null)
                AppConfiguration.Config.ClientDisplayName = configName;
            if (configId != null)
                AppConfiguration.Config.ClientID = configId;
            if (configPrivateKey != null)
                AppConfiguration.Config.ClientPrivateKey = configPrivateKey;
            if (alias != null)
                AppConfiguration.Config.DefaultAlias = alias;
            if (hostname != null)
                AppConfiguration.Config.DefaultHostname = hostname;
            if (appCounter != -1)
                AppConfiguration.Config.AppCounter = (AppConfiguration.AppCounters)appCounter;

            // Unlike the strings, the three flags are always overwritten; an intent without them
            // switches all three services off, because the default is false.
            AppConfiguration.Config.UsesAlarmingServices = intent.GetBooleanExtra("UsesAlarmingServices", false);
            AppConfiguration.Config.UsesLocationsServices = intent.GetBooleanExtra("UsesLocationsServices", false);
            AppConfiguration.Config.UsesMessagingServices = intent.GetBooleanExtra("UsesMessagingServices", false);
        }

        /// <summary>
        /// Plain start: the intent gets no action, only the optional extras and the NewTask flag.
        /// </summary>
        public static void StartService(this Context context, Type serviceType, Bundle args = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Checked on the main thread when the posted action runs, not when the caller
                // invokes the method; a background app gets only an error log.
                if (!App.IsInForeground)
                {
                    Messager.LogError("[SERVICES]", $"Unable to start service {serviceType} because the app is in background");
                    return;
                }

                // Any matching service outside Misc.Pid is stopped before the new start, so the
                // service is restarted rather than left as it is.
                if (IsWrongServiceRunning(serviceType, context))
                {
                    Messager.LogInfo("[SERVICES]", $"Service {serviceType} was already running => restart it");

                    var stopIntent = new Intent(context, serviceType);

                    stopIntent.SetAction(BackgroundServiceHelper.ACTION_STOP_SERVICE);

                    context.StopService(stopIntent);
                }

                var startIntent = new Intent(context, serviceType);

                if (args != null)
                {
                    startIntent.PutExtras(args);
                }


                context.StartService(startIntent.AddFlags(ActivityFlags.NewTask));
            });
        }

        /// <summary>
        /// Same flow as StartService, but it only restarts instances marked foreground, and it tags
        /// the intent with ACTION_START_SERVICE.
        /// </summary>
        public static void StartForegroundService(this Context context, Type serviceType, Bundle args = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                 if (!App.IsInForeground)
                {
                    Messager.LogError("[SERVICES]", $"Unable to start service {serviceType} because the app is in background");
                    return;
                }

                if (IsWrongServiceRunningInForeground(serviceType, context))
                {
                    Messager.LogInfo("[SERVICES]", $"Service {serviceType} was already running => restart it");

                    var stopIntent = new Intent(context, serviceType);

                    stopIntent.SetAction(BackgroundServiceHelper.ACTION_STOP_SERVICE);

                    context.StopService(stopIntent);
                }
                
                var startIntent = new Intent(context, serviceType);

                if (args != null)
                {
                    startIntent.PutExtras(args);
                }

                startIntent.SetAction(ACTION_START_SERVICE);

                // From API level O the platform's StartForegroundService is used; older levels
                // fall back to StartService with the same intent.
                if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
                {
                    context.StartForegroundService(startIntent);
                }
                else
                {
                    context.StartService(startIntent);
                }
            });
        }

        /// <summary>
        /// Matches by comparing the Java class name of serviceType with each running service's
        /// class name. The first match decides: true only if its Pid differs from Misc.Pid. No
        /// match returns false.
        /// </summary>
        public static bool IsWrongServiceRunning(Type serviceType, Context context)
        {
            var manager = (ActivityManager)context.GetSystemService(Context.ActivityService);
            foreach (ActivityManager.RunningServiceInfo service in manager.GetRunningServices(Integer.MaxValue))
            {
                if (Class.FromType(serviceType).Name.Equals(service.Service.ClassName))
                {
                    return service.Pid != Misc.Pid;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike IsWrongServiceRunning, this keeps scanning and returns true only for a match that
        /// is both foreground and outside Misc.Pid.
        /// </summary>
        public static bool IsWrongServiceRunningInForeground(Type serviceType, Context context)
        {
            var manager = (ActivityManager)context.GetSystemService(Context.ActivityService);
            foreach (ActivityManager.RunningServiceInfo service in manager.GetRunningServices(Integer.MaxValue))
            {
                if (Class.FromType(serviceType).Name.Equals(service.Service.ClassName) && service.Foreground && service.Pid != Misc.Pid)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
