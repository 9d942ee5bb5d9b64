/*
 * Handles push-notification events for messaging accounts. Subscribing polls every active account,
 * and unsubscribing asks the server to drop this device's subscription. An incoming push polls the
 * server it names: the code finds the account, creates a short-lived provider, refreshes or
 * creates the push subscription keyed by a hash of the Firebase token, then syncs chats and
 * messages. While the provider exists, its new-message event raises a local notification when the
 * app is in the background. An unauthorized error ends a poll with a login-required notification
 * rather than a logged error.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Helpers;
using Messaging.Shared.Models;
using Plugin.DeviceInfo;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.Core.EventArg;
using ElvaTo.Exceptions;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Helpers;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.Messaging.Services;
using ElvaTo.Resources;
using Xamarin.Forms;
using Net.Shared.Helpers;
using Net.Shared;

namespace ElvaTo.Messaging.Dependencies
{
    public class MessagingPushHandler : IPushHandler
    {
        /// <summary>
        /// Identifies this device when filtering out the user's own messages. When device info is
        /// unsupported, it falls back to idiom and platform text.
        /// </summary>
        private string CurrentDeviceID
        {
            get
            {
                return CrossDeviceInfo.IsSupported ? CrossDeviceInfo.Current.Id : $"{Device.Idiom} - {Device.RuntimePlatform}";
            }
        }

        public Task Subscribe(PushSubscribeEventArgs e)
        {
            // Each active account is polled with a null notification type, which Handle treats
            // like "chat". Task.WhenAll enumerates the selection, so the polls run concurrently.
            // With no active accounts, the task completes at once.
            return Task.WhenAll(((Kernel.Get<IAccountManagement>().Accounts)
                .Where(x => x.IsActive))
                .ToList().Select(a => Handle(a.Id, null)));
        }

        public async Task Unsubscribe(PushUnsubscribeEventArgs e)
        {
            try
            {
                Messager.LogDebug("[MESSAGING]", $"Remote push notifications: unsubscribing... {e}");

                using (var provider = new MessagingProvider(e.Account))
                {
                    // The same hash derivation is used in RefreshSubscription, so this call
                    // targets the subscription created there.
                    var subscriptionId = Kernel.Get<IHashService>().Hash(AppConfiguration.Config.FirebaseToken);
                    await provider.Unsubscribe(e.Account.Id, subscriptionId, e.Account.LifeToken);
                }
            }
            catch (Exception e1)
            {
                // Any failure is logged and swallowed, so callers always get a completed task.
                Messager.LogError("[MESSAGING]", " Remote push notifications: refresh failed: " + e1.Message);
            }
        }

        private async Task RefreshSubscription(MessagingProvider provider, string serverId, CancellationToken token)
        {
            try
            {
                // Without a Firebase token there is nothing to register, so Handle goes on to sync
                // without touching the subscription.
                if (string.IsNullOrEmpty(AppConfiguration.Config.FirebaseToken))
                    return;

                var subscriptionId = Kernel.Get<IHashService>().Hash(AppConfiguration.Config.FirebaseToken);
                Messager.LogDebug("[MESSAGING]", "Remote push notifications: refreshing... serverId=" + serverId + "; subscriptionId:" + subscriptionId);

                // A false result means the server does not hold this subscription. A new one is
                // then created from the raw token, and its result is only logged.
                if (await provider.RefreshSubscription(serverId, subscriptionId, token) == false)
                {
                    Messager.LogDebug("[MESSAGING]", "Remote push notifications: subscribing... serverId=" + serverId);
                    Messager.LogDebug("[MESSAGING]", "Remote push notifications: subscribed: " + await provider.Subscribe(new global::Messaging.Shared.Parameters.SubscribeParameters(serverId, AppConfiguration.Config.FirebaseToken), token));
                }
            }
            catch (SvUnauthorizedException)
            {
                // Rethrown so that Handle can send the login-required notification. Any other
                // failure is logged, and the sync still proceeds.
                throw;
            }
            catch (Exception e1)
            {
                Messager.LogError("[MESSAGING]", " Remote push notifications: refresh failed: " + e1.Message);
            }
        }

        /// <summary>
        /// The payload key "serverId" selects the account, and "data" carries the notification
        /// type.
        /// </summary>
        public Task HandleMessage(PushMessageEventArgs msg) => Handle(msg["serverId"], msg["data"]);

        private async Task Handle(string serverId, string notificationType)
        {
            MessagingProvider provider = null;
            try
            {
                Messager.LogDebug("[MESSAGING]", "Remote push notifications: polling... serverId=" + serverId + " type=" + notificationType);

                if (serverId == null)
                    throw new ArgumentNullException(nameof(serverId));

                // A null, unknown or inactive server throws here and reaches the general catch,
                // where it is only logged.
                var account = (Kernel.Get<IAccountManagement>().Accounts).FirstOrDefault(x => x.Id == serverId);
                if (account == null)
                    throw new Exception("Server not found");
                if (account.IsActive == false)
                    throw new UnauthorizedAccessException("Server not connected");

                var token = account.LifeToken;
                provider = new MessagingProvider(account);
                // The handler is attached before syncing so that messages found during the sync
                // reach ProviderOnMessageReceived. The finally block detaches it and disposes the
                // provider.
                provider.MessageReceived += ProviderOnMessageReceived;

                await RefreshSubscription(provider, serverId, token);

                // "message", "chat" and empty types all sync chats and then messages. Any other
                // type only refreshes the subscription.
                if (notificationType == "message")
                {
                    await provider.SyncChatsFor(account, token);
                    await provider.SyncMessagesFor(account, token);
                }
                else if (string.IsNullOrEmpty(notificationType) || notificationType == "chat")
                {
                    await provider.SyncChatsFor(account, token);
                    await provider.SyncMessagesFor(account, token);
                }
            }
            catch (SvUnauthorizedException e1)
            {
                Messager.LogWarn("[MESSAGING]", " Remote push notifications: " + e1.Message);

                // A login prompt is sent only for a real push with a type. Polls started by
                // Subscribe pass null and stay silent. The account is looked up again because the
                // earlier variable is out of scope, and its alias may be null.
                if (!string.IsNullOrEmpty(notificationType))
                {
                    var account = serverId == null ? null : (Kernel.Get<IAccountManagement>().Accounts).FirstOrDefault(x => x.Id == serverId);
                    Kernel.Get<IAuthNotificationClient>().SendNotification(account?.Alias, serverId,
                        notificationType == "message" ? AppResources.LabelMessageReceivedLoginRequired : AppResources.LabelMessageChatReceivedLoginRequired);
                }
                return;
            }
            catch (Exception e1)
            {
                Messager.LogError("[MESSAGING]", " Remote push notifications: " + e1.Message);
            }
            finally
            {
                if (provider != null)
                {
                    provider.MessageReceived -= ProviderOnMessageReceived;
                    provider.Dispose();
                }
            }
        }

        private void ProviderOnMessageReceived(object sender, NewMessagesEventArgs e)
        {
            try
            {
                if (App.IsInForeground)
                    return;

                // A message is dropped only when both its sender equals the server user and its
                // device ID equals this device. For example, the user's own message sent from
                // another phone is still kept.
                var messages = e.Messages.Where(q => !string.Equals(q.Sender, e.ServerUser, StringComparison.CurrentCultureIgnoreCase)
                                                     || !string.Equals(q.DeviceID, CurrentDeviceID, StringComparison.CurrentCultureIgnoreCase)).ToList();

                // If nothing remains after filtering, no notification is sent.
                if (messages.FirstOrDefault() == null)
                    return;

                Messager.LogInfo("[MESSAGING]", "MessagingPushHandler: Sending a notification");
                // The payload order is message list, chat id, then server id.
                Kernel.Get<IMessagingNotificationClient>().Send(e.Chat?.DisplayName, new object[] { messages, e.ChatId, e.ServerId });
            }
            catch (Exception e1)
            {
                Messager.LogError("[MESSAGING]", $"MessagingPushHandler: Notification failed: {e1.Message}");
            }
        }
    }
}
