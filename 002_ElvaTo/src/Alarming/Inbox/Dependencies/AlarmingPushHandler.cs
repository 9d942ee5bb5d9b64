/*
 * Handles push lifecycle calls and push messages for alarming. Subscribe runs Handle for every
 * active account with a forced push subscription, while HandleMessage runs it for the message's
 * server ID without one. Handle builds a short-lived AlarmingNotificationProvider per account,
 * listens to its AlarmsReceived, optionally subscribes, polls, and unhooks and disposes it in
 * finally. Received alarms raise a local notification only while the app is in the foreground, and
 * an unauthorized response sends a login-required notification instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core.EventArg;
using ElvaTo.Interfaces;
using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.Exceptions;
using ElvaTo.Resources;

namespace ElvaTo.Alarming.Inbox.Dependencies
{
    public class AlarmingPushHandler : IPushHandler
    {
        private const string TAG = "[ALARMING]";

        public Task Subscribe(PushSubscribeEventArgs e)
        {
            // Handle catches and logs its own failures, so one account failing does not stop the
            // others.
            return Task.WhenAll(Kernel.Get<IAccountManagement>(true).Accounts.Where(x => x.IsActive)
                      .ToList().Select(a => Handle(a.Id, true)));
        }

        public async Task Unsubscribe(PushUnsubscribeEventArgs e)
        {
            try
            {
                Messager.LogDebug(TAG, $"Remote push notifications: unsubscribing... {e}");
                // A single-server provider is built only to remove the registration and is
                // disposed right after; failures are logged, not rethrown.
                using (var provider = new AlarmingNotificationProvider(e.Account))
                {
                    await provider.UnsubscribeFromPush(e.Account.Id);
                }
            }
            catch (Exception ex)
            {
                Messager.LogError(TAG, "Remote push notifications: refresh failed: " + ex.Message);
            }
        }

        public Task HandleMessage(PushMessageEventArgs msg)
        {
            // If the "serverId" value is null, Handle takes the branch that walks all accounts.
            return Handle(msg["serverId"], false);
        }

        private async Task Handle(string serverId, bool forceSubscibe)
        {
            // Kept so finally can unhook and dispose every provider created, even when a later
            // step throws.
            var providers = new System.Collections.Generic.List<AlarmingNotificationProvider>();
            try
            {
                Messager.LogDebug(TAG, $"Remote push notifications: polling... serverId={serverId}; forceSubscibe={forceSubscibe}");
                if (serverId == null)
                {
                    //all! this should not happen at the moment as we get serverId all the time now
                    foreach (var acc in Kernel.Get<IAccountManagement>(true).Accounts)
                    {
                        // An inactive account throws and ends the loop, so the accounts after it
                        // are not processed.
                        if (!acc.IsActive)
                            throw new UnauthorizedAccessException("Server not connected");

                        var provider = new AlarmingNotificationProvider(acc);
                        providers.Add(provider);
                        provider.AlarmsReceived += ProviderOnAlarmsReceived;
                        if (forceSubscibe)
                            await provider.SubscribeToPush(acc.Id);

                        // Runs even after a forced subscribe, so current alarms are fetched either
                        // way.
                        await provider.PollOrSubscribe(acc.Id);
                    }
                }
                else
                {
                    var acc = Kernel.Get<IAccountManagement>(true).Accounts.FirstOrDefault(x => x.Id == serverId);
                    if (acc == null)
                        throw new Exception("Server not found");

                    if (!acc.IsActive)
                        throw new UnauthorizedAccessException("Server not connected");

                    var provider = new AlarmingNotificationProvider(acc);
                    providers.Add(provider);
                    provider.AlarmsReceived += ProviderOnAlarmsReceived;
                    if (forceSubscibe)
                        await provider.SubscribeToPush(serverId);

                    await provider.PollOrSubscribe(serverId);
                }
            }
            catch (SvUnauthorizedException ex)
            {
                Messager.LogDebug(TAG, "Remote push notifications: " + ex.Message);

                // With no serverId there is no account to look up, so the notification goes out
                // with a null alias.
                var acc = serverId == null ? null : Kernel.Get<IAccountManagement>(true).Accounts.FirstOrDefault(x => x.Id == serverId);
                Kernel.Get<IAuthNotificationClient>(true).SendNotification(acc?.Alias, serverId, AppResources.LabelAlarmReceivedLoginRequired);
            }
            catch (Exception ex)
            {
                Messager.LogError(TAG, "Remote push notifications: " + ex.Message);
            }
            finally
            {
                foreach (var provider in providers)
                {
                    // Unhooked before Dispose so the handler holds no link to a disposed provider.
                    provider.AlarmsReceived -= ProviderOnAlarmsReceived;
                    provider.Dispose();
                }
            }
        }

        /// <summary>
        /// Drops alarms when the app is in the background or the batch is empty; errors from the
        /// notification client are logged only.
        /// </summary>
        private void ProviderOnAlarmsReceived(object sender, NewAlarmsEventArgs e)
        {
            try
            {

                if (!App.IsInForeground)
                    return;

                if (e.Alarms.Count == 0)
                    return;

                Messager.LogInfo(TAG, "AlarmingPushHandler: Sending a notification");
                Kernel.Get<IAlarmNotificationClient>(true).Send(null, e.Alarms);
            }
            catch (Exception ex)
            {
                Messager.LogError(TAG, "AlarmingPushHandler: Notification failed: " + ex.Message);
            }
        }
    }
}
