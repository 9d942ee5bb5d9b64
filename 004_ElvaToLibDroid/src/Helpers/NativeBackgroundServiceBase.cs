/*
 * Generic Android service host that runs one IBackgroundService on a worker task. OnStartCommand
 * restores configuration from the intent and then re-initializes the app. It then starts
 * TService.Run with a fresh cancellation source. The running flag and token field are shared
 * between the start path, the task's finally block, and OnDestroy. Cleanup clears running, which
 * allows the next start command to launch a new run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using ElvaTo.Core;
using ElvaTo.Interfaces;
using Net.Shared.Helpers;
using ElvaTo.Lib.Droid.Dependencies;

namespace ElvaTo.Lib.Droid.Helpers
{
    /// <summary>
    /// TService needs a parameterless constructor because each run creates it with
    /// Activator.CreateInstance.
    /// </summary>
    public class NativeBackgroundServiceBase<TService> : Service where TService : class, IBackgroundService, new()
    {
        /// <summary>
        /// Created inside the worker task and nulled in its finally block. It is cancelled by
        /// Cleanup and before each new run.
        /// </summary>
        CancellationTokenSource token;
        /// <summary>
        /// True from the start command that launches a run until Cleanup; blocks overlapping runs.
        /// </summary>
        bool running;

        public override IBinder OnBind(Intent intent)
        {
            // Binding isn't supported; the service is only started.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Messager.LogInfo("[SERVICES]", $"OnStartCommand running={running} Type={GetType()}");

            // A start command arriving during a run does nothing, but it still asks the platform
            // to redeliver its intent.
            if (running)
            {
                return StartCommandResult.RedeliverIntent;
            }
            running = true;

            // Since this service can start by itself, we need to parse the intent to update the AppContext
            // Notice that In the current state we are unable to use DI
            Messager.LogTrace("[SERVICES]", "Parse Intent");
            // Must run before the ClientID check, because a service restarted by the platform has
            // only its intent to restore the configuration from.
            BackgroundServiceHelper.UnwrapClientInfo(intent);

            // Without a ClientID nothing can be run. The service stops itself and asks not to be
            // recreated. running stays true here.
            if (string.IsNullOrEmpty(AppConfiguration.Config.ClientID))
            {
                Messager.LogDebug("[SERVICES]", $"ClientID was not initialized. Stopping {GetType()}");
                this.StopSelf();

                return StartCommandResult.NotSticky;
            }

            Messager.LogTrace("[SERVICES]", "ReInitialise the AppContext : " + AppConfiguration.Config.ClientID);

            var initializer = new AppInitializer();
            initializer.InitializeApp();

            // Start the Backgroud processing
            Messager.LogTrace("[SERVICES]", "Service Start Command");

            // Cancels a leftover token from an earlier run before the new task replaces it.
            token?.Cancel();

            Task.Run(() =>
            {
                TService service = default(TService);
                try
                {
                    token = new CancellationTokenSource();
                    Messager.LogTrace("[SERVICES]", "Started running task.");

                    // A fresh TService per run; it is disposed in the finally block if it
                    // implements IDisposable.
                    service = Activator.CreateInstance<TService>();

                    // Blocks the worker thread until Run completes or fails.
                    service.Run(token.Token).Wait();
                }
                catch (OperationCanceledException)
                {
                    Messager.LogTrace("[SERVICES]", $"OperationCanceledException occured. Type: {GetType()}");
                }
                catch (Exception ex)
                {
                    Messager.LogWarn("[SERVICES]", $"Exception: {ex.Message} Inner: {ex.InnerException} Stack: {ex.StackTrace}; Type: {GetType()}");
                }
                finally
                {
                    // Always runs. It releases the service and token and resets running through
                    // Cleanup, so a later start command can run again.
                    Messager.LogTrace("[SERVICES]", $"Finished running task. Type:{GetType()}");

                    (service as IDisposable)?.Dispose();

                    token?.Dispose();
                    token = null;

                    Cleanup();
                }
            });

            // Asks the platform to restart the service with the same intent if its process is
            // killed.
            return StartCommandResult.RedeliverIntent;
        }

        /// <summary>
        /// Called both from the task's finally block and from OnDestroy. Cancelling the token in
        /// OnDestroy is what signals a running TService to stop.
        /// </summary>
        void Cleanup()
        {
            Messager.LogTrace("[SERVICES]", $"Cleanup called. Type: {GetType()}");

            token?.Cancel();
            running = false;
        }

        public override void OnDestroy()
        {
            Messager.LogInfo("[SERVICES]", $"Service Destroyed. Type: {GetType()}");

            Cleanup();
            base.OnDestroy();
        }

        /// <summary>
        /// Only logs; removing the task does not stop the run.
        /// </summary>
        public override void OnTaskRemoved(Intent rootIntent)
        {
            Messager.LogTrace("[SERVICES]", $"Task Removed Called. Type: {GetType()}");

        }
    }
}
