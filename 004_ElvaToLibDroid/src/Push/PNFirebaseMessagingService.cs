/*
 * Receives Firebase messaging events and forwards them to the shared PushManager singleton. The
 * app is initialized before each data message is handled. New tokens are stored in the
 * configuration and announced as a subscription.
 */
using Android.App;
using Android.Util;
using ElvaTo.Helpers;
using Net.Shared.Helpers;
using ElvaTo.Core.EventArg;
using Firebase.Messaging;
using Newtonsoft.Json;
using ElvaTo.Core;
using ElvaTo.Lib.Droid.Dependencies;

namespace ElvaTo.Lib.Droid.Push
{
    /// <summary>
    /// https://stackoverflow.com/questions/50100538/downloading-image-in-notification-in-c-sharp-xamarin
    /// https://github.com/xamarin/xamarin-android/blob/d354fc4d59dcf2533e22bc191e060ecaabb891c9/files/monodroid/watch/Mono.Android.Wear.dll.template
    /// https://developer.xamarin.com/guides/android/platform_features/notifications/local_notifications/
    /// https://developer.xamarin.com/guides/android/platform_features/firebaseinvitesdk/firebase-dynamic-links/#Handling_Deep_Links
    /// https://github.com/xamarin/mobile-samples/blob/master/FirebaseInSkate2/MessagingWithFirebase/MessagingWithFirebase/PCLStorageService.cs
    /// </summary>
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PNFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            // Messages without a "type" entry in their data are logged and dropped.
            if (!message.Data.TryGetValue("type", out string pushType))
            {
                Log.Debug("FIREBASE", ": Unknown message type");
                return;
            }

            Log.Debug("FIREBASE", "Message type: " + pushType);

            // Process the Message
            var initializer = new AppInitializer();
            // Initializes the app first, because this service can run while the rest of the app is
            // not set up.
            initializer.InitializeApp();

            // The message type is passed both as the first argument and inside the event args,
            // together with the whole data dictionary.
            Net.Shared.Property.Singleton<PushManager>.Instance.OnMessage(pushType, new PushMessageEventArgs(pushType, message.Data)).SilentRun();
        }

        public override void OnNewToken(string p0)
        {
            // Save the Token
            var token = p0;
            // Stores the token that RegisterForPushNotifications would otherwise fetch, keeping
            // both paths on the same setting.
            AppConfiguration.Config.FirebaseToken = token;

            // Each new token is reported to PushManager as a successful subscription.
            Net.Shared.Property.Singleton<PushManager>.Instance.OnSubscribe(new PushSubscribeEventArgs(true)).SilentRun();
        }

        private void ScheduleJob()
        {
        }
    }
}
