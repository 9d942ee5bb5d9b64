using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using Messaging.Shared.Models;
using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.ApplicationMenu;
using ElvaTo.Core;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.Resources;

namespace ElvaTo.Lib.Droid.Dependencies
{
    /// <summary>
    /// Posts one notification per server and chat, counting unread messages in a static set shared
    /// by all instances.
    /// </summary>
    public class MessagingNotificationClient : IMessagingNotificationClient,INotificationBuilder
    {
        static HashSet<Message> _unreadMessages = new HashSet<Message>();
        /// <summary>
        /// Only one chat can be muted at a time, normally the one on screen.
        /// </summary>
        static string DisabledChatId;
        WeakReference<Context> _serviceContextRef;
        public Context ServiceContext => _serviceContextRef != null && _serviceContextRef.TryGetTarget(out var ctx) ? ctx : null;

        const int NotificationIDOther = 20;
        const int NotificationIDTouchVue = 21;
        const int NotificationIDSnapVue = 22;
        const int NotificationIDBrareTro = 23;

        public const string VIEW_MESSAGING = "VIEW_MESSAGING";

        /// <summary>
        /// Chat id is lower-cased so ids differing only in case share a channel and notification.
        /// </summary>
        string ChannelID(string serverId, string chatId) => $"{serverId}-{chatId?.ToLowerInvariant()}";
        /// <summary>
        /// Rounded hash of the channel id plus a per-client offset of 20 to 23; the channel id is
        /// also used as the tag, so Cancel and Notify must pass both.
        /// </summary>
        int NotificationID(string serverId, string chatId) => AlarmNotificationClient.StableHash(ChannelID(serverId, chatId)) / 100 * 100 +
            (AppConfiguration.Config.ClientID == "SnapVue" ? NotificationIDSnapVue :
            AppConfiguration.Config.ClientID == "TouchVue" ? NotificationIDTouchVue :
            AppConfiguration.Config.ClientID == "BrareTro" ? NotificationIDBrareTro : NotificationIDOther);

        public MessagingNotificationClient() : this(Android.App.Application.Context)
        {

        }

        HashSet<string> _channels = new HashSet<string>();

        public MessagingNotificationClient(Context serviceContext)
        {
            _serviceContextRef = new WeakReference<Context>(serviceContext);

            NotificationClient.SetHandler(VIEW_MESSAGING, new NotificationClickHandler
            {
                OpenPage = (s) =>
               {
                   return ApplicationPages.Messages;
               },
                CustomHandler = (s, c) =>
                {
                    ClearNotifications(s, c);
                    return c;
                },
            });

            NotificationClient.SetHandler("messaging", new NotificationClickHandler
            {
                OpenPage = (s) =>
               {
                   return ApplicationPages.Messages;
               },
                CustomHandler = (s, c) =>
                {
                    ClearNotifications(s, c);
                    return c;
                }
            });

        }

        /// <summary>
        /// Case-insensitive match on server and chat; removing the messages before dismissing lets
        /// the next message restart the count at one.
        /// </summary>
        public void ClearNotifications(string serverId, string chatId)
        {
            var msgs = _unreadMessages.Where(x => string.Equals(x.ServerID, serverId, StringComparison.InvariantCultureIgnoreCase) && string.Equals(x.ChatID, chatId, StringComparison.InvariantCultureIgnoreCase)).ToList();
            foreach (var message in msgs)
            {
                _unreadMessages.Remove(message);
            }

            DismissNotification(serverId, chatId);
        }

        void DismissNotification(string serverId, string chatId)
        {
            try
            {
                var channelId = ChannelID(serverId, chatId);
                var id = NotificationID(serverId, chatId);
                if (ServiceContext?.GetSystemService(Context.NotificationService) is NotificationManager notificationManager)
                {
                    notificationManager.Cancel(channelId, id);
                }

            }
            catch (Exception ex)
            {
                Messager.LogWarn("[MESSAGING]",ex,"Unable to dismiss the notification " + serverId + ", " + chatId);
            }
        }

        /// <summary>
        /// Forgets unread messages of the server without cancelling any shown notification.
        /// </summary>
        public void ClearNotifications(string serverId)
        {
            var msgs = _unreadMessages.Where(x => string.Equals(x.ServerID, serverId, StringComparison.InvariantCultureIgnoreCase)).ToList();
            foreach (var message in msgs)
            {
                _unreadMessages.Remove(message);
            }
        }
        /// <summary>
        /// data must hold the message list, chat id and server id at indexes 0, 1 and 2.
        /// </summary>
        public void Send(string title, params object[] data)
        {
            Messager.LogTrace("[MESSAGING]","MessagingNotificationClient: Send");
            var messages = data[0] as List<Message>;
            var chatId = data[1] as string;
            var serverId = data[2] as string;

            SendNotification(title, messages, chatId, serverId);
        }

        public void SendNotification(string title, List<Message> newMessages, string chatId, string serverId)
        {
            if (ServiceContext == null) { Messager.LogWarn("[MESSAGING]","MessagingNotificationClient: ServiceContext is null"); return; }

            if (AppConfiguration.Config.MuteMessagingNotifications) { Messager.LogWarn("[MESSAGING]","MessagingNotificationClient: notifications muted"); return; }

            if (string.Equals(DisabledChatId, chatId, StringComparison.CurrentCultureIgnoreCase))
            {
                Messager.LogWarn("[MESSAGING]","MessagingNotificationClient: notifications disabled for chat " + DisabledChatId);
                return;
            }

            if (!(ServiceContext.GetSystemService(Context.NotificationService) is NotificationManager notificationManager))
            {
                Messager.LogError("[MESSAGING]","MessagingNotificationClient: NotificationManager is not accessible...");
                return;
            }

            // Messaging Channel
            title = title ?? AppResources.TitleMessagingChannel;

            // Adds the new messages to the unread set and keeps only those not seen before; if
            // none are new and the count is one, lastLbxMsg is null.
            var lastMsg = newMessages.Where(x => _unreadMessages.Add(x)).ToList();
            var channelId = ChannelID(serverId, chatId);
            var id = NotificationID(serverId, chatId);

            // create notification channel
            if (_channels.Add(channelId))
            {
                if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    var name = notificationManager.GetNotificationChannel(channelId);
                    if (name == null)
                    {
                        NotificationChannel notificationChannel = new NotificationChannel(channelId, title, NotificationImportance.Default);
                        if (AppConfiguration.Config.AppCounter != AppConfiguration.AppCounters.Messaging)
                            notificationChannel.SetShowBadge(false);
                        notificationManager.CreateNotificationChannel(notificationChannel);
                    }
                    else
                    {
                        if (!string.Equals(name.Name, title, StringComparison.InvariantCulture))
                            name.Name = title;
                    }
                }
            }

            // Grouping title. last message chat header + Received messages
            var lastLbxMsg = lastMsg.FirstOrDefault();
            // Counts unread messages of this chat on this server, compared case-sensitively.
            var count = _unreadMessages.Count(x => x.ChatID == chatId && x.ServerID == serverId);

            string text;
            // More than one unread shows a count; otherwise the sender and a media label or the
            // message text.
            if (count > 1) text = (count).GetNumResource(AppResources.LabelZeroMessagesReceived, AppResources.LabelOneMessageReceived, AppResources.LabelFewMessagesReceived, AppResources.LabelManyMessagesReceived);
                else text = $"{lastLbxMsg.Sender}: " + (lastLbxMsg.MediaType == MediaTypes.Audio ? AppResources.MessageAudioMessageReceived :
                                     lastLbxMsg.MediaType == MediaTypes.Photo ? AppResources.MessagePhotoMessageReceived :
                                     lastLbxMsg.MediaType == MediaTypes.Video ? AppResources.MessageVideoMessageReceived :
                                     lastLbxMsg.MediaType == MediaTypes.File ? AppResources.MessageFileMessageReceived : lastLbxMsg.Text);

            // Navigate to Messaging
            Intent intent = ServiceContext.PackageManager.GetLaunchIntentForPackage(Android.App.Application.Context.PackageName);
            NotificationClient.SetNotificationData(intent, chatId, serverId);

            intent.SetAction(VIEW_MESSAGING);
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask | ActivityFlags.SingleTop);
            // UpdateCurrent keeps one pending intent per chat and refreshes its extras.
            var pendingIntent = PendingIntent.GetActivity(ServiceContext, id, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            // Notification Builder
            NotificationCompat.Builder builder = (int)Android.OS.Build.VERSION.SdkInt >= 26 ? new NotificationCompat.Builder(ServiceContext, channelId) :
                new global::AndroidX.Core.App.NotificationCompat.Builder(ServiceContext);

            Android.App.Notification notification = builder.SetChannelId(channelId)
                    .SetAutoCancel(true)
                    .SetContentTitle(title)
                    .SetContentText(text)
                    .SetContentIntent(pendingIntent)
                    .SetSmallIcon(Resource.Drawable.app_notification)
                    .SetNumber(_unreadMessages.Count)
                    .Build();

            Messager.LogDebug("[MESSAGING]","MessagingNotificationClient: publishing...");
            notificationManager?.Notify(channelId, id, notification);
        }

        public void EnableForChat(string chatId)
        {
            DisabledChatId = null;
        }

        public void DisableForChat(string chatId)
        {
            DisabledChatId = chatId;
        }
    }
}
