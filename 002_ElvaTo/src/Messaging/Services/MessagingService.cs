/*
 * Keeps messages in sync and raises notifications: a background loop ticks every 100 ms and, once
 * the configured polling interval has passed or the provider sets RefreshExpected, refreshes the
 * server list and syncs messages, clearing old message data on a separate, longer interval.
 * Incoming messages reach ProviderOnMessageReceived through the provider's MessageReceived event,
 * subscribed in the constructor and removed in Dispose, and are filtered before going to the
 * notification client.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Helpers;
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Net.Shared;
using Net.Shared.Helpers;
using Plugin.DeviceInfo;
using ElvaTo.Core;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Dependencies;
using ElvaTo.Messaging.Interfaces;
using Xamarin.Forms;

namespace ElvaTo.Messaging.Services
{
    [Description(ResourceKey = "LabelMessagingService")]
    public class MessagingService : IBackgroundService
    {
        private readonly IMultiServerMessagingProvider _provider;
        private readonly Stopwatch _watch;
        private readonly Stopwatch _watchClearing;

        /// <summary>
        /// Uses the device id when the plugin supports this platform, otherwise a string of idiom
        /// and platform; incoming messages are compared against it to spot ones sent from this
        /// device.
        /// </summary>
        private string CurrentDeviceID => (CrossDeviceInfo.IsSupported)
            ? CrossDeviceInfo.Current.Id
            : $"{Device.Idiom} - {Device.RuntimePlatform}";

        public MessagingService() : this(new MessagingProvider())
        {

        }

        public MessagingService(IMultiServerMessagingProvider provider)
        {
            Messager.LogInfo("[MESSAGING]", "MessagingService created");

            AppContext.AddLink(this);
            _provider = provider;
            _provider.MessageReceived += ProviderOnMessageReceived;
            _watch = new Stopwatch();
            _watchClearing = new Stopwatch();
        }

        private void ProviderOnMessageReceived(object sender, NewMessagesEventArgs e)
        {
            try
            {
                // Resolved on every event; if it is null, no notification is sent.
                var notificationClient = Kernel.Get<IMessagingNotificationClient>();
                // A message is dropped only when its sender is the server user and its DeviceID is
                // this device, both compared ignoring case, so a message by the same user from
                // another device still notifies. UI and hidden messages are removed afterwards.
                var filteredMessages = e.Messages.Where(q => !string.Equals(q.Sender, e.ServerUser, StringComparison.CurrentCultureIgnoreCase) 
                                                             || !string.Equals(q.DeviceID, CurrentDeviceID, StringComparison.CurrentCultureIgnoreCase))
                                                 .Where(x => !x.IsUIMessage && !x.IsHidden).ToList();

                // do not send notification if filtered messages is empty
                if(!(filteredMessages.FirstOrDefault() is Message))
                    return;

                Messager.LogInfo("[MESSAGING]", "MessagingService: Sending a notification");
                notificationClient?.Send(e.Chat?.DisplayName, filteredMessages, e.ChatId, e.ServerId);
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", "Notification failed: " + ex.Message);
            }
        }

        public async Task Run(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                _watch.Start();
                _watchClearing.Start();
                while (true)
                {
                    try
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        await Task.Delay(100, token);
                        if (_watch.ElapsedMilliseconds < AppConfiguration.Config.MessagePollingInterval && !_provider.RefreshExpected)
                            continue;
                        // Cleared before syncing, so a refresh requested during the pass triggers
                        // another one on a following tick.
                        _provider.RefreshExpected = false;

                        token.ThrowIfCancellationRequested();
                        await _provider.UpdateServersList();

                        token.ThrowIfCancellationRequested();
                        // A false result from SyncMessages ends the loop.
                        if (!_provider.SyncMessages(token))
                            break;

                        token.ThrowIfCancellationRequested();
                        // Clearing runs on its own stopwatch, first removing message data older
                        // than the configured expiration hours, then old messages.
                        if (_watchClearing.ElapsedMilliseconds > AppConfiguration.Config.MessageClearingInterval)
                        {
                            await _provider.ClearOldMessageData(
                                    AppConfiguration.Config.MessageExpirationPeriodInHours,
                                    token);
                            await _provider.ClearOldMessages(token);
                            _watchClearing.Restart();
                        }

                        // The polling interval counts from the end of the finished pass.
                        _watch.Restart();
                    }
                    catch (TaskCanceledException ex)
                    {
                        Messager.LogWarn("[MESSAGING]", ex.Message + " " + ex.StackTrace);
                        break;
                    }
                    catch (Exception ex)
                    {
                        Messager.LogError("[MESSAGING]", ex.Message + " " + ex.StackTrace);
                        // Both stopwatches restart after a failure, so the next sync waits a full
                        // polling interval unless RefreshExpected is set, and clearing waits a
                        // full clearing interval.
                        _watch.Restart();
                        _watchClearing.Restart();
                    }
                }
            }, token);
        }

        /// <summary>
        /// Unsubscribes from MessageReceived before disposing the provider, then drops the link
        /// added in the constructor.
        /// </summary>
        public void Dispose()
        {
            if (_provider != null)
            {
                _provider.MessageReceived -= ProviderOnMessageReceived;
            }
            (_provider as IDisposable)?.Dispose();
            AppContext.RemoveLink(this);
            Messager.LogInfo("[MESSAGING]", "MessagingService disposed");
        }
    }
}
