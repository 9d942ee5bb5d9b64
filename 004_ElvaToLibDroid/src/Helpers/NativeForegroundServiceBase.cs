/*
 * Runs a TService worker inside an Android started foreground service that shows a status-bar
 * notification. OnStartCommand creates the worker once and makes the service foreground. It then
 * dispatches on the intent action: start runs Run on a pool thread under a new
 * CancellationTokenSource, stop tears everything down, and any other action goes to HandleAction.
 * The _cts field is the shared running flag. The worker raises NotificationChanged to replace the
 * notification, whose stop button sends the stop action back to this same service type.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using Java.Lang;
using ElvaTo.Resources;
using System;
using System.Threading;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using ElvaTo.Core;
using ElvaTo.Interfaces;
using ElvaTo.Lib.Droid.Dependencies;

namespace ElvaTo.Lib.Droid.Helpers
{
    public abstract class NativeForegroundServiceBase<TService> : Service
        where TService : class, IForegroundService, new()
    {
        NotificationManager _notificationManager;
        CancellationTokenSource _cts;
        string _tag;

        /// <summary>
        /// Hash of the current token source, used only in logs to tell runs apart; 0 when nothing
        /// is running.
        /// </summary>
        int Id => _cts?.GetHashCode() ?? 0;
        /// <summary>
        /// False as soon as StopService cancels, even while Run has not yet returned.
        /// </summary>
        bool IsServiceStarted => _cts != null && !_cts.IsCancellationRequested;

        protected TService Instance;
        protected CancellationToken Token => _cts?.Token ?? default;

        /// <summary>
        /// Hash of the runtime type, so each subclass has its own id and later Notify calls replace
        /// the foreground notification rather than adding one.
        /// </summary>
        protected virtual int NOTIFICATION_ID => GetType().GetHashCode();
        protected virtual string CHANNEL_ID => "General";
        protected virtual string CHANNEL_NAME => "General";


        protected virtual void HandleAction(Intent intent)
        {
        }

        /// <summary>
        /// Subclasses may override this. The default falls back to the client display name and
        /// placeholder text, is ongoing so it cannot be swiped away, opens the app on tap and
        /// carries a stop button.
        /// </summary>
        protected virtual NotificationCompat.Builder GetNotification(ForegroundNotificationParameters e)
        {
            return new NotificationCompat.Builder(global::Android.App.Application.Context, CHANNEL_ID)
                .SetContentTitle(e.Title ?? AppConfiguration.Config.ClientDisplayName)
                .SetContentText(e.Text ?? "Some text here...")
                .SetTicker(e.Text)
                .SetSmallIcon(Resource.Drawable.app_notification)
                .SetWhen(JavaSystem.CurrentTimeMillis())
                .SetOngoing(true)
                .SetContentIntent(BuildIntentToShowMainActivity())
                .AddAction(BuildStopServiceAction());
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        void CreateNotificationChannels()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // An existing channel with this id is left as it is, including its name and
                // importance.
                if (_notificationManager.GetNotificationChannel(CHANNEL_ID) == null)
                {
                    var chan = new NotificationChannel(CHANNEL_ID, CHANNEL_NAME, NotificationImportance.Low);
                    chan.SetShowBadge(false);
                    _notificationManager.CreateNotificationChannel(chan);
                }
            }
        }

        public override void OnCreate()
        {
            _tag = GetType().ToString();
            base.OnCreate();

            Messager.LogTrace("[SERVICES]", $"{_tag}: Creating the service...");

            _notificationManager = (NotificationManager)GetSystemService(NotificationService);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                CreateNotificationChannels();
            }

            Messager.LogInfo("[SERVICES]", $"{_tag}: The service has been created: {Misc.Pid}");
        }

        /// <summary>
        /// Static in a generic class, so all instances of the same closed TService type share one
        /// counter; it is reset to 0 after a successful construction.
        /// </summary>
        static int CreationCounter;
        /// <summary>
        /// Per service object: the worker is built and the service made foreground once, not on
        /// every start command.
        /// </summary>
        bool initialized;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Messager.LogTrace("[SERVICES]", $"{_tag}: isServiceStarted={IsServiceStarted}; Action={intent?.Action}; startId={startId}");

            // On the third construction failure in a row the service stops. The first two failures
            // retry the construction at once within the same start command.
            if (!initialized)
            {
                try
                {
                    Instance = new TService();
                    Instance.NotificationChanged += Instance_NotificationChanged;
                    CreationCounter = 0;
                    initialized = true;
                }
                catch
                {
                    CreationCounter++;
                    if (CreationCounter > 2)
                    {
                        Messager.LogWarn("[SERVICES]", $"{_tag}: Unable to create {typeof(TService)}. Stopping the service...");
                        StopSelf();
                        return StartCommandResult.NotSticky;
                    }
                    else
                    {
                        Messager.LogWarn("[SERVICES]", $"{_tag}: Unable to create {typeof(TService)}. Try {CreationCounter} of 3...");
                        // The recursive call returns the result of the successful or final
                        // attempt, so the system sees a single result.
                        return OnStartCommand(intent, flags, startId);
                    }
                }

                var notification = Instance.BuildNotification();
                // Android 10 and later get the location foreground type; older versions use the
                // overload without a type.
                if(Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    StartForeground(NOTIFICATION_ID, BuildNotification(notification),
                        global::Android.Content.PM.ForegroundService.TypeLocation);
                }
                else
                {
                    StartForeground(NOTIFICATION_ID, BuildNotification(notification));
                }
            }

            if(intent != null)
            {
                if (intent.Action.Equals("ElvaTo.action.START_SERVICE"))
                {
                    if (IsServiceStarted)
                    {
                        Messager.LogInfo("[SERVICES]", $"{_tag}: The service is already started... Pid:{Misc.Pid} Id:{Id}");
                        return StartCommandResult.RedeliverIntent;
                    }

                    Messager.LogTrace("[SERVICES]", $"{_tag}: The service is starting...");

                    // The ClientID check runs after the intent is unwrapped, and an empty id stops
                    // the service before the app is initialised.
                    BackgroundServiceHelper.UnwrapClientInfo(intent);

                    if (string.IsNullOrEmpty(AppConfiguration.Config.ClientID))
                    {
                        Messager.LogWarn("[SERVICES]", $"{_tag}: ClientID was not initialized. Stopping the service...");
                        StopSelf();
                        return StartCommandResult.NotSticky;
                    }

                    var app = new AppInitializer();
                    app.InitializeApp();
                    Messager.LogTrace("[SERVICES]", $"{_tag}: App context initialized: {AppConfiguration.Config.ClientID}");

                    // StartService is async void and returns at its first await, so this method
                    // goes on logging while Run is still executing.
                    StartService();

                    Messager.LogInfo("[SERVICES]", $"{_tag}: The service has been started: {AppConfiguration.Config.ClientID} Pid:{Misc.Pid} Id:{Id}");
                }
                else if (intent.Action.Equals("ElvaTo.action.STOP_SERVICE"))
                {
                    StopService();
                    return StartCommandResult.NotSticky;
                }
                else
                {
                    HandleAction(intent);
                }
            }

            // RedeliverIntent asks the system to restart the service and resend the last intent if
            // the process is killed.
            return StartCommandResult.RedeliverIntent;
        }

        async void StartService()
        {
            if (IsServiceStarted)
                return;

            Messager.LogDebug("[SERVICES]", $"{_tag}: Starting {typeof(TService)}...");

            // The using holds the original source and disposes it only after the finally block has
            // already set _cts to null.
            using (_cts = new CancellationTokenSource())
            {
                try
                {
                    // Passing the token to Task.Run cancels the task before it starts if a stop
                    // came first; once Run has started, it must watch the token itself.
                    await Task.Run(() => Instance?.Run(_cts.Token), _cts.Token);
                }
                catch (System.OperationCanceledException)
                {
                    Messager.LogTrace("[SERVICES]", $"{_tag}: OperationCanceledException occured Pid:{Misc.Pid} Id:{Id}");
                }
                catch (System.Exception ex)
                {
                    Messager.LogWarn("[SERVICES]", $"{_tag}: {ex.Message} Inner: {ex.InnerException} Stack: {ex.StackTrace} Pid:{Misc.Pid} Id:{Id}");
                }
                finally
                {
                    Messager.LogTrace("[SERVICES]", $"{_tag}: Finished Pid:{Misc.Pid} Id:{Id}");
                    _cts = null;
                }
            }
        }

        protected void StopService()
        {
            Messager.LogTrace("[SERVICES]", $"{_tag}: The service is stopping...");

            // Cancel only signals Run and does not wait for it; _cts stays set until the finally
            // block in StartService runs.
            _cts?.Cancel();
            if (Instance != null)
            {
                Instance.NotificationChanged -= Instance_NotificationChanged;
            }
            (Instance as IDisposable)?.Dispose();
            // Nulling the worker makes the second call from OnDestroy skip the unsubscribe and
            // dispose. Initialized stays true, so this service object does not build a new worker.
            Instance = null;

            // stop the foreground service - the notification icon will be removed from the status bar.
            StopForeground(StopForegroundFlags.Remove);

            StopSelf();

            Messager.LogInfo("[SERVICES]", $"{_tag}: The service has been stopped: {AppConfiguration.Config.ClientID} Pid:{Misc.Pid} Id:{Id}");
        }

        void Instance_NotificationChanged(ForegroundNotificationParameters e)
        {
            // Reposting under NOTIFICATION_ID replaces the foreground notification in place. If
            // the manager is null, the update is dropped.
            _notificationManager?.Notify(NOTIFICATION_ID, BuildNotification(e));
            Messager.LogTrace("[SERVICES]", $"{_tag}: Notification changed at {DateTime.Now:f}");
        }

        public override void OnDestroy()
        {
            Messager.LogTrace("[SERVICES]", $"{_tag}: The service {GetType()} is shutting down");
            // Calling StopService here means destruction without a stop action still cancels Run
            // and disposes the worker.
            StopService();
            _notificationManager?.Cancel(NOTIFICATION_ID);
            base.OnDestroy();
        }

        Notification BuildNotification(ForegroundNotificationParameters e)
        {
            try
            {
                return GetNotification(e).Build();
            }
            catch (System.Exception ex)
            {
                Messager.LogWarn("[SERVICES]", " "+_tag +": BuildNotification error - " + ex.Message);
                throw;
            }
        }

        PendingIntent BuildIntentToShowMainActivity()
        {
            // Opens the app's launcher activity with a custom action. Request code 0 with
            // UpdateCurrent makes every notification reuse one PendingIntent.
            var notifIntent = PackageManager.GetLaunchIntentForPackage(Android.App.Application.Context.PackageName);
            notifIntent.SetAction("ElvaTo.action.MAIN_ACTIVITY");
            notifIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask);
            return PendingIntent.GetActivity(this, 0, notifIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
        }

        NotificationCompat.Action BuildStopServiceAction()
        {
            // Targets the runtime subclass, so the stop action reaches OnStartCommand of the same
            // service and takes the STOP branch.
            var intent = new Intent(this, GetType());
            intent.SetAction("ElvaTo.action.STOP_SERVICE");
            var pendingIntent = PendingIntent.GetService(this, 0, intent, PendingIntentFlags.Immutable);

            var builder = new NotificationCompat.Action.Builder(global::Android.Resource.Drawable.IcMediaPause, AppResources.ButtonStop, pendingIntent);
            return builder.Build();
        }
    }
}
