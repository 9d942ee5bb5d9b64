/*
 * Shows one Android notification telling the user that credentials are needed for one or more
 * servers, and tapping it opens the Servers page. A static set of server IDs, shared by all
 * instances, counts the pending requests. The text names the single server when one is pending and
 * is generic when there are more. The constructor registers the tap handler for the
 * VIEW_SERVERSPAGE action, and that handler removes the tapped server's entry. The notification ID
 * depends on the configured client ID and also serves as channel ID and PendingIntent request
 * code, so each send replaces the previous notification instead of adding one.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using ElvaTo.ApplicationMenu;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Resources;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class AuthNotificationClient :
        IAuthNotificationClient,
        INotificationBuilder
    {
        public const string VIEW_SERVERSPAGE = @"VIEW_SERVERSPAGE";

        /// <summary>
        /// Static, so pending requests are counted across every instance.
        /// </summary>
        private static readonly HashSet<string> Requests = new HashSet<string>();
        private static ILogger Logger = Net.Shared.Kernel.Get<ILogManager>(false)?.ForFeature("[AUTH]");

        /// <summary>
        /// Per instance: remembers which channel IDs this object has already checked, so the
        /// channel lookup runs once per ID.
        /// </summary>
        private readonly HashSet<int> _channels = new HashSet<int>();
        private int NotificationIDOther = 30;
        private int NotificationIDTouchVue = 31;
        private int NotificationIDSnapVue = 32;
        private int NotificationIDBrareTro = 33;

        /// <summary>
        /// For example, ClientID "TouchVue" gives 31, and any unlisted client gives 30.
        /// </summary>
        private int NotificationID => AppConfiguration.Config.ClientID switch
        {
            "SnapVue" => NotificationIDSnapVue,
            "TouchVue" => NotificationIDTouchVue,
            "BrareTro" => NotificationIDBrareTro,
            _ => NotificationIDOther
        };

        /// <summary>
        /// Held weakly so this object does not keep the context alive. Once the context is
        /// collected, ServiceContext is null and SendNotification only logs.
        /// </summary>
        private WeakReference<Context> _serviceContextRef;

        public Context ServiceContext => _serviceContextRef != null && _serviceContextRef.TryGetTarget(out var context) ? context : null;

        public AuthNotificationClient()
            : this(Application.Context) { }

        public AuthNotificationClient(Context serviceContext)
        {
            _serviceContextRef = new WeakReference<Context>(serviceContext);

            NotificationClient.SetHandler(VIEW_SERVERSPAGE,
                new NotificationClickHandler
                {
                    OpenPage = s => ApplicationPages.Servers,
                    CustomHandler = (s, d) =>
                    {
                        // The handler's first argument is used as the server ID to remove, and the
                        // data is returned unchanged.
                        ClearNotifications(s);
                        return d;
                    }
                });
        }

        /// <summary>
        /// A null or empty ID clears every pending request. Removing an ID that is not in the set
        /// does nothing.
        /// </summary>
        public void ClearNotifications(string serverId)
        {
            if (string.IsNullOrEmpty(serverId))
            {
                Requests.Clear();
            }
            else
            {
                Requests.Remove(serverId);
            }
        }
        /// <summary>
        /// Expects at least two items: data[0] is the server ID and data[1] is the message, while
        /// title becomes the alias. Items that are not strings arrive as null.
        /// </summary>
        public void Send(string title, params object[] data)
        {
            SendNotification(title, data[0] as string, data[1] as string);

        }
        public void SendNotification(string alias, string serverId, string message)
        {
            if (ServiceContext == null)
            {
                Logger?.Warn("AuthNotificationClient: ServiceContext is null");
                return;
            }

            // Sending for server A twice keeps the count at 1, so the specific text stays. Sending
            // for A and then B makes it 2 and switches to the generic text.
            Requests.Add(serverId);

            var tx = Requests.Count == 1
                ? string.IsNullOrEmpty(alias) ? message : Net.Shared.Helpers.Misc.TryFormat(AppResources.ExceptionCredentialsRequired, alias, message)
                : AppResources.ExceptionMultipleCredentialsRequired;

            Intent intent = ServiceContext.PackageManager
                .GetLaunchIntentForPackage(Application.Context.PackageName);

            NotificationClient.SetNotificationData(intent, serverId, null);

            // This action matches the key registered in the constructor, which routes the tap to
            // the Servers page.
            intent.SetAction(VIEW_SERVERSPAGE);

            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask | ActivityFlags.SingleTop);

            var notificationId = NotificationID;

            // UpdateCurrent replaces the extras of an existing PendingIntent with the same request
            // code, so a tap carries the latest server ID.
            PendingIntent pendingIntent = PendingIntent.GetActivity(ServiceContext, notificationId, intent,
                PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // From Android O a notification needs a channel ID, and the notification ID string is
            // used as that ID.
            var builder = Build.VERSION.SdkInt >= BuildVersionCodes.O
                ? new Notification.Builder(ServiceContext, notificationId.ToString())
                : new Notification.Builder(ServiceContext);

            Notification notification = builder
                .SetAutoCancel(true)
                .SetContentTitle(AppConfiguration.Config.ClientDisplayName)
                .SetContentText(tx)
                .SetContentIntent(pendingIntent)
                .SetSmallIcon(Resource.Drawable.app_notification)
                .Build();

            var notificationManager = ServiceContext.GetSystemService(Context.NotificationService) as NotificationManager;

            if (notificationManager == null)
            {
                Logger?.Error("AuthNotificationClient: NotificationManager is not accessible...");
                return;
            }

            if (_channels.Add(notificationId))
            {
                // The channel is created only when the device does not already have it. It must
                // exist before Notify on Android O and later.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O
                    && notificationManager.GetNotificationChannel(notificationId.ToString()) == null)
                {
                    var channel = new NotificationChannel(notificationId.ToString(),
                        AppResources.TitleSystemChannel, NotificationImportance.Default);

                    channel.SetShowBadge(false);
                    notificationManager.CreateNotificationChannel(channel);
                }
            }

            Logger?.Debug("AuthNotificationClient: publishing...");

            // Notifying with the same ID replaces the shown notification rather than stacking a
            // new one.
            notificationManager.Notify(notificationId, notification);
        }
    }
}
