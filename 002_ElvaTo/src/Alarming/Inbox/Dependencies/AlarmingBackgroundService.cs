/*
 * Runs alarm synchronization in a background polling loop and turns incoming alarms into
 * notifications. The constructor subscribes to the provider's AlarmsReceived event and registers
 * the instance with AppContext. Run then repeats a cycle every second: wait, refresh the server
 * list, call Sync. A cancellation, a failed Sync or a TaskCanceledException ends the loop, while
 * other exceptions are logged and the loop goes on. Dispose reverses the constructor's setup and
 * releases the provider.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Interfaces;
using ElvaTo.Models;

namespace ElvaTo.Alarming.Inbox.Dependencies
{
    public class AlarmingBackgroundService : IBackgroundService, IDisposable
    {
        private readonly IMultiServerAlarmingProvider _provider;

        private ObservableCollection<TaldaTec> Subscriptions { get; set; }

        public AlarmingBackgroundService() : this(new AlarmingNotificationProvider())
        {
        }

        public AlarmingBackgroundService(IMultiServerAlarmingProvider provider)
        {
            AppContext.AddLink(this);
            _provider = provider;
            _provider.AlarmsReceived += ProviderOnAlarmsReceived;
            Messager.LogInfo("[ALARMING]", $"AlarmingBackgroundService created {_provider?.GetHashCode() ?? 0}");
        }

        private void ProviderOnAlarmsReceived(object sender, NewAlarmsEventArgs e)
        {
            try
            {
                if (_provider == null)
                    return;

                // A notification is raised here only when the app is in the foreground or the
                // alarm's server has push disabled.
                if (_provider.IsPushEnabled(e.ServerId) && !App.IsInForeground)
                    return;

                // An empty batch produces no notification.
                if (e.Alarms.Count == 0)
                    return;

                Messager.LogInfo("[ALARMING]", "AlarmingBackgroundService: Sending a notification");
                ((INotificationBuilder)Kernel.Get<IAlarmNotificationClient>(true))?.Send(null, e.Alarms);
            }
            catch (Exception error)
            {
                Messager.LogError("[ALARMING]", "AlarmingBackgroundService: Notification failed: " + error.Message);
            }
        }

        public async Task Run(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                // The loop ends only through one of the break statements.
                while (true)
                {
                    try
                    {
                        if (token.IsCancellationRequested)
                            break;

                        // Wait for 1 second
                        await Task.Delay(1000, token);
                        // Checked again after the delay so a cancellation during the wait does not
                        // start another update cycle.
                        token.ThrowIfCancellationRequested();

                        // Update Alarming providers
                        await _provider.UpdateServersList();
                        token.ThrowIfCancellationRequested();

                        // Sync all alarming subscriptions
                        var success = _provider.Sync();
                        // A false result from Sync stops polling for good, and the task returned
                        // by Run completes.
                        if (!success)
                            break;
                    }
                    catch (TaskCanceledException error)
                    {
                        Messager.LogTrace("[ALARMING]", "AlarmingBackgroundService: " + error.Message + " " + error.StackTrace);
                        // A cancellation during Task.Delay arrives here and ends the loop.
                        break;
                    }
                    catch (Exception error)
                    {
                        // Other errors are logged, and the next cycle starts after another
                        // one-second delay.
                        Messager.LogError("[ALARMING]", "AlarmingBackgroundService: " + error.Message + " " + error.StackTrace);
                    }
                }
            },
            token);
        }

        public void Dispose()
        {
            Messager.LogInfo("[ALARMING]", $"AlarmingBackgroundService disposed {_provider?.GetHashCode() ?? 0}");
            if (_provider != null)
            {
                // The handler is detached first so no notifications are sent while the provider is
                // shutting down.
                _provider.AlarmsReceived -= ProviderOnAlarmsReceived;
                // Dispose is synchronous, so the unsubscribe task is passed to SilentRun instead
                // of being awaited.
                _provider.UnsubscribeAll().SilentRun();
            }
            (_provider as IDisposable)?.Dispose();
            AppContext.RemoveLink(this);
        }
    }
}
