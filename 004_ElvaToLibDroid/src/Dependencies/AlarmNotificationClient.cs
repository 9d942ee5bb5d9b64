/*
 * Turns batches of realtime alarms into one Android notification per alarm source, and registers
 * the handlers that run when such a notification or its intent is opened. Send adds incoming
 * alarms to the static AlarmNotifiedItems set for their source, picks a title and text from the
 * running count, and posts under an id built from StableHash of the source id plus a per-client
 * base. ReadAlarms, the ACK_ALARM handler and ClearNotifications remove a source's entry and
 * cancel its notification using the same id formula. The host context is held weakly, so every
 * platform call depends on ServiceContext still resolving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using ElvaTo.ApplicationMenu;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.Helpers;
using ElvaTo.Resources;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Interfaces;
using ElvaTo.WebServices.RealtimeAlarm;
using ElvaTo.WebServices.RealtimeAlarm.Models;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class AlarmNotificationClient : IAlarmNotificationClient, INotificationBuilder
    {
        /// <summary>
        /// Held weakly so this object does not keep the context alive; once it is collected
        /// ServiceContext returns null and Send returns early with a warning.
        /// </summary>
        private WeakReference<Context> _serviceContextRef;
        public Context ServiceContext => _serviceContextRef != null && _serviceContextRef.TryGetTarget(out var ctx) ? ctx : null;

        /// <summary>
        /// Resolved once for the class and may be null, which is why every log call uses the
        /// null-conditional operator.
        /// </summary>
        static ILogger Logger = Kernel.Get<ILogManager>(false)?.ForFeature("[ALARMING]");
        /// <summary>
        /// Per-instance record of notification ids whose channel was already checked, so channel
        /// lookup runs once per id for this object's lifetime.
        /// </summary>
        HashSet<int> _channels = new HashSet<int>();

		/// <summary>
		/// Static and shared by every instance: maps a source id to the alarms already shown in
		/// that source's notification, so later batches add to the same list.
		/// </summary>
		public static Dictionary<string, HashSet<Alarm>> AlarmNotifiedItems = new Dictionary<string, HashSet<Alarm>>();

        /// <summary>
        /// Base ids added to the rounded source hash; they stay below 100, so they never carry into
        /// the hundreds part of the notification id.
        /// </summary>
        int NotificationIDOther = 10;
        int NotificationIDTouchVue = 11;
        int NotificationIDSnapVue = 12;
        int NotificationIDBrareTro = 13;
        public const string VIEW_ALARMLIST = "VIEW_ALARMLIST";
        public const string VIEW_VARIABLEPAGE = "VIEW_VARIABLEPAGE";
        public const string ACK_ALARM = "ACK_ALARM";

        public const string OPEN_SNAPVUE = "OPEN_SNAPVUE";

        /// <summary>
        /// Chooses the base from three known client IDs by exact, case-sensitive match; any other
        /// ClientID gets 10.
        /// </summary>
        private int NotificationBaseID
        {
            get
            {
                if (AppConfiguration.Config.ClientID == "SnapVue") return NotificationIDSnapVue;
                if (AppConfiguration.Config.ClientID == "TouchVue") return NotificationIDTouchVue;
                if (AppConfiguration.Config.ClientID == "BrareTro") return NotificationIDBrareTro;

                return NotificationIDOther;
            }
        }

        /// <summary>
        /// Shared CustomHandler: the first '|' field of data, or serverId when data is null, names
        /// the entry dropped from AlarmNotifiedItems, so the next Send starts that source's list
        /// again; when the server's notification is overwritten the app id is put in front of the
        /// data.
        /// </summary>
        string ReadAlarms(string serverId, string data)
        {
            var alarmId = data?.Split('|').ElementAtOrDefault(0) ?? serverId;
            AlarmNotificationClient.AlarmNotifiedItems.Remove(alarmId);

            if (AppConfiguration.Config.IsAlarmNotificationOverwritten(serverId, out var appId))
                return appId + "|" + data;

            return data;
        }
        /// <summary>
        /// Uses the application context when no service context is given.
        /// </summary>
        public AlarmNotificationClient() : this(Android.App.Application.Context)
        {

        }

        /// <summary>
        /// Each handler registered here is keyed by a notification type or an intent action; the
        /// three list keys send an overwritten server to the Messages page.
        /// </summary>
        public AlarmNotificationClient(Context serviceContext)
        {
            _serviceContextRef = new WeakReference<Context>(serviceContext);

            NotificationClient.SetHandler("OPEN_SNAPVUE", new NotificationClickHandler
            {
                OpenPage = (serverId) =>
                {
                    if (AppConfiguration.Config.IsAlarmNotificationOverwritten(serverId, out var appId))
                        return ApplicationPages.Messages;
                    return ApplicationPages.AlarmingInbox;
                },
                CustomHandler = ReadAlarms
            });


            // Same as OPEN_SNAPVUE except that one client ID goes to the alarm list page instead
            // of the inbox.
            NotificationClient.SetHandler("alarm", new NotificationClickHandler
            {
                OpenPage = (serverId) =>
                {
                    if (AppConfiguration.Config.IsAlarmNotificationOverwritten(serverId, out var appId))
                        return ApplicationPages.Messages;
                    if (AppConfiguration.Config.ClientID == "TouchVue") return ApplicationPages.Alarming;

                    return ApplicationPages.AlarmingInbox;
                },
                CustomHandler = ReadAlarms
            });

            NotificationClient.SetHandler(VIEW_ALARMLIST, new NotificationClickHandler
            {
                OpenPage = (serverId) =>
                {
                    if (AppConfiguration.Config.IsAlarmNotificationOverwritten(serverId, out var appId))
                        return ApplicationPages.Messages;
                    return ApplicationPages.Alarming;
                },
                CustomHandler = ReadAlarms
            });

            // Always opens the variable details page, whatever the server.
            NotificationClient.SetHandler(VIEW_VARIABLEPAGE, new NotificationClickHandler
            {
                OpenPage = (s) =>
               {
                   return ApplicationPages.VariableDetails;
               },
                CustomHandler = ReadAlarms
            });

            // Acknowledges alarms from the notification without any page logic of its own; any
            // failure, including a missing account, is only logged.
            NotificationClient.SetHandler(ACK_ALARM, new NotificationClickHandler
            {
                OpenPage = (s) =>
                {
                    return ApplicationPages.AlarmingInbox;
                },
                CustomAsyncHandler = async (serverId, d) =>
                {
                    try
                    {
                        // Expects "sourceId|alarmId|alarmId...": the first field finds the
                        // account, and every following field is passed to Ack as an alarm id.
                        var data = d.Split('|');
                        var sourceId = data[0];
                        AlarmNotifiedItems.Remove(sourceId);

                        var account = Kernel.Get<IAccountManagement>(true).GetAccountById(sourceId);
                        if (account == null) throw new Exception($"Server with id {sourceId} not found");

                        var client = new RealTimeAlarmWebClient(account.Authenticator, account.RegistryService);
                        await client.Ack(data.Skip(1).ToArray(), account.LifeToken);

                        // Reached only when Ack completes without throwing, so a failed
                        // acknowledgement leaves the notification showing.
                        DismissNotification(sourceId);
                    }
                    catch (Exception ex)
                    {
                        Logger?.Error("AlarmNotificationClient: Ack alarms error", ex);
                    }

                    // The data is handed back unchanged, whether or not the acknowledgement
                    // succeeded.
                    return d;
                }
            });



        }

        /// <summary>
        /// Rebuilds the id Send used for this source, so it cancels only that source's
        /// notification.
        /// </summary>
        void DismissNotification(string serverId)
        {
            var notificationManager = (NotificationManager)ServiceContext.GetSystemService(Context.NotificationService);
            if (notificationManager == null) { Logger?.Trace("AlarmNotificationClient: NotificationManager is null"); return; }
            // Dividing by 100 and multiplying back clears the last two digits before the base is
            // added: a hash of 592 with the base 12 gives 500 + 12 = 512.
            var tag = StableHash(serverId) / 100 * 100 + NotificationBaseID;
            notificationManager.Cancel(tag);
        }

        /// <summary>
        /// String hash that stays the same across process restarts; null gives 0.
        /// </summary>
        internal static int StableHash(string value)
        {
            if (value == null) return 0;
            unchecked
            {
                int hash = 17;
                // Unchecked arithmetic lets the value wrap instead of throwing; for "A": 17 * 31 +
                // 65 = 592.
                foreach (var c in value) hash = hash * 31 + c;
                return hash;
            }
        }

        /// <summary>
        /// A null or empty server id clears every source's stored alarms, but it cancels only the
        /// notification whose id is StableHash(null) = 0 plus the base, i.e. the base id alone.
        /// </summary>
        public void ClearNotifications(string serverId)
        {
            if (string.IsNullOrEmpty(serverId)) AlarmNotificationClient.AlarmNotifiedItems.Clear();
                else
                AlarmNotificationClient.AlarmNotifiedItems.Remove(serverId);

            DismissNotification(serverId);
        }

        /// <summary>
        /// Opens the app's own launch activity with the notification data attached; the action
        /// chosen by client ID selects which registered handler runs.
        /// </summary>
        PendingIntent BuildAlarmListActivity(string additionalData, string serverId, string clientId, int notificationId)
        {
            var intent = ServiceContext.PackageManager.GetLaunchIntentForPackage(global::Android.App.Application.Context.PackageName);
            Logger?.Trace("AlarmNotificationClient: Created Intent");
            NotificationClient.SetNotificationData(intent, additionalData, serverId);
            intent.SetAction(clientId == "TouchVue" ? VIEW_ALARMLIST : OPEN_SNAPVUE);
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask | ActivityFlags.SingleTop);
            // Passing the notification id as request code keeps one pending intent per source, and
            // CancelCurrent replaces the earlier one so it carries the latest data.
            return PendingIntent.GetActivity(ServiceContext, notificationId, intent, PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);
        }

        /// <summary>
        /// Same construction as BuildAlarmListActivity, but with the VIEW_VARIABLEPAGE action.
        /// </summary>
        PendingIntent BuildVariableDetailsActivity(string additionalData, string serverId, string clientId, int notificationId)
        {
            var intent = ServiceContext.PackageManager.GetLaunchIntentForPackage(global::Android.App.Application.Context.PackageName);
            Logger?.Trace("AlarmNotificationClient: Created Intent");
            NotificationClient.SetNotificationData(intent, additionalData, serverId);
            intent.SetAction(VIEW_VARIABLEPAGE);
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask | ActivityFlags.SingleTop);
            return PendingIntent.GetActivity(ServiceContext, notificationId, intent, PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);
        }

        /// <summary>
        /// Only data[0] is read and it must be an IEnumerable of Alarm; the title argument is
        /// replaced before use, and nothing is shown when muted, when the context is gone or when
        /// the list is empty.
        /// </summary>
        public void Send(string title, params object[] data)
        {
            if (ServiceContext == null) { Logger?.Warn("AlarmNotificationClient: ServiceContext is null"); return; }

            if (AppConfiguration.Config.MuteAlarmNotifications) return;
            if (data.Length == 0) return;

            var alarms = (data[0] as IEnumerable<Alarm>)?.ToList();
            if (alarms == null || alarms.Count == 0) return;

            // Group
            var first = alarms.First();
            // Only the first alarm is used for the source, channel and click data, so every alarm
            // in a batch is taken as coming from the same source.
            var additionalData = first.SourceId + "|" + first.properties?.FirstOrDefault();
            var sourceId = first.SourceId;

            Logger?.Trace("AlarmNotificationClient: Creating Notification");
            var clientId = AppConfiguration.Config.ClientID;

            // Same formula as DismissNotification; a source id whose hash has the same hundreds
            // part shares this id and channel.
            var notificationId = StableHash(first.SourceId) / 100 * 100 + NotificationBaseID;
            NotificationManager notificationManager = (NotificationManager)ServiceContext.GetSystemService(Context.NotificationService);

            if (notificationManager == null) { Logger?.Trace("AlarmNotificationClient: NotificationManager is null"); return; }

            // On API 26 and up the channel id is the notification id as text, created once with
            // high importance and vibration; badges stay off unless the app counter is set to
            // alarms.
            if (_channels.Add(notificationId))
            {
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    // Alarm Source name + alarm Channel
                    var channelName = first.Alias + ": " + AppResources.TitleAlarmingChannel;
                    var name = notificationManager.GetNotificationChannel(notificationId + "") ;
                    if (name == null)
                    {
                        NotificationChannel notificationChannel = new NotificationChannel(notificationId + "", channelName, NotificationImportance.High);
                        notificationChannel.EnableVibration(true);
                        if (AppConfiguration.Config.AppCounter != AppConfiguration.AppCounters.Alarms)
                            notificationChannel.SetShowBadge(false);
                        notificationChannel.LockscreenVisibility = NotificationVisibility.Public;
                        notificationManager.CreateNotificationChannel(notificationChannel);
                    }
                    else if(!string.Equals(name.Name,channelName, StringComparison.InvariantCulture))
                    {
                        name.Name = channelName;
                    }
                }
            }

            // Remove notification item if notification is dismissed by user alone assume all items are read
            var activeNotifications = notificationManager.TryGet(x => x.GetActiveNotifications(), new global::Android.Service.Notification.StatusBarNotification[0]);
            // If no notification with this id is still showing for this package, the user has
            // dismissed it, so the stored alarms for the source are dropped and the list starts
            // with this batch.
            if (!activeNotifications.Any(x => x.PackageName == Android.App.Application.Context.PackageName && x.Id == notificationId))
                AlarmNotificationClient.AlarmNotifiedItems?.Remove(first.SourceId);

            // Fetches the set kept for this source, creating it when missing, so the new alarms
            // join the ones still showing.
            var notItemsForSource = AlarmNotificationClient.AlarmNotifiedItems.GetOrCreate(first.SourceId);

            // Append new received alarms
            foreach (var alarm in alarms) notItemsForSource.Add(alarm);

            // Grouping title. e.g. 1 alarm: alarm display name, otherwise server alias
            var count = notItemsForSource.Count;
            // Example: a first batch of one alarm titles the notification with its display name;
            // when a second batch arrives while it is still showing, the count becomes 2 and the
            // title switches to the server alias.
            if (count == 1) title = first.DisplayName;
            else title = first.Alias;

            // Grouping text: only display the last alarm event code if 1, list 2 ~ 5, more than 5: list the qty
            var text = count == 1 ? (first.EventCodeString) :
                        count <= 5 ? string.Join(System.Environment.NewLine, notItemsForSource.Select(x => x.DisplayName + ": " + (x.EventCodeString)).ToArray()) :
                        count.GetNumResource(AppResources.LabelAlarmsOne, AppResources.LabelAlarmsOne, AppResources.LabelAlarmsFew, AppResources.LabelAlarmsMany);
            // Covers a null event code when one alarm is shown, or a null plural resource.
            if (text == null) text = "You may have new alarms";

            var getContentIntent = BuildAlarmListActivity(additionalData, sourceId, clientId, notificationId);

            // Notification Builder
            NotificationCompat.Builder builder = (int)Build.VERSION.SdkInt >= 26 ? new NotificationCompat.Builder(ServiceContext, notificationId + "") :
            new NotificationCompat.Builder(ServiceContext);
            // The badge number is the size of this batch, not the total held for the source.
            builder = builder.SetAutoCancel(true).SetNumber(alarms.Count()).
                SetChannelId(notificationId + "").
                SetContentText(text).SetContentTitle(title).
                SetContentIntent(getContentIntent).SetSmallIcon(Resource.Drawable.app_notification);

            if ((int)Build.VERSION.SdkInt >= 16)
            {
                NotificationCompat.InboxStyle inboxStyle = new NotificationCompat.InboxStyle();
                // Newest first, each alarm taking two inbox lines: time or date with event code,
                // then properties[1], or an empty line when it is missing.
                foreach (var alarm in notItemsForSource.OrderByDescending(x => x.Timestamp))
                {
                    // The local time is written back into the stored alarm, so later batches read
                    // the converted value.
                    alarm.Timestamp = alarm.Timestamp.ToLocalTime();
                    var time = new System.Text.StringBuilder();
                    time.Append(alarm.Timestamp.Date == DateTime.Today ? alarm.Timestamp.ToShortTimeString() : alarm.Timestamp.ToShortDateString());
                    time.Append($" {alarm.eventCode}");

                    inboxStyle.AddLine(time.ToString());
                    inboxStyle.AddLine(alarm.properties?.ElementAtOrDefault(1) ?? string.Empty);
                }
                builder.SetStyle(inboxStyle);

            }


            Logger?.Trace("AlarmNotificationClient: Building notification");
            var notification = builder.Build();

            Logger?.Trace("AlarmNotificationClient: Notification Manager called -> Notify.");
            notificationManager.Notify(notificationId, notification);

        }

    }
}
