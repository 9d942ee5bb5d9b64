/*
 * Routes taps on app notifications to registered handlers. SetHandler stores handlers per action
 * name, ignoring case. Init, or a direct call to CheckNotificationClicked, then inspects the
 * launching intent and lets the matching handler transform the attached data. It then asks the
 * multiserver menu to open the page the handler picks. SetNotificationData is the counterpart that
 * attaches the data and server id to an outgoing intent.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Net.Shared.Helpers;
using ElvaTo.ApplicationMenu;
using ElvaTo.Helpers;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public static class NotificationClient
    {
        public const string KEY_NOTIFICATIONDATA = "KEY_NOTIFICATIONDATA";
        public const string KEY_NOTIFICATIONSERVER = "KEY_NOTIFICATIONSERVER";

        static Dictionary<string, NotificationClickHandler> Handlers
            = new Dictionary<string, NotificationClickHandler>(StringComparer.CurrentCultureIgnoreCase);

        public static Type ActivityType;

        public static void SetHandler(string action, NotificationClickHandler handler)
        {
            // Replaces any handler already registered for the same action.
            Handlers[action] = handler;
        }

        public static void Init(Type mainActivityType, Intent intent)
        {
            ActivityType = mainActivityType;
            CheckNotificationClicked(intent);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe failures; every exception is
        /// caught and logged here.
        /// </summary>
        public static async void CheckNotificationClicked(Intent intent)
        {
            try {
                var type = intent.GetStringExtra("type");
                // A non-empty "type" extra overrides the intent action as the lookup key; a null
                // key makes the lookup throw, which ends up in the log.
                var action = string.IsNullOrEmpty(type) ? intent.Action : type;
                if (!Handlers.TryGetValue(action, out var handler))
                    return;
                var notificationData = intent.HasExtra(KEY_NOTIFICATIONDATA)
                    ? intent.GetStringExtra(KEY_NOTIFICATIONDATA) : null;

                // Falls back to a "serverId" extra when the class's own server key is missing.
                var server = intent.HasExtra(KEY_NOTIFICATIONSERVER) ? intent.GetStringExtra(KEY_NOTIFICATIONSERVER) :
                    intent.HasExtra("serverId") ? intent.GetStringExtra("serverId") : null;

                //use customHandler over data first
                if (handler?.CustomHandler != null)
                    notificationData = handler.CustomHandler(server, notificationData);

                // Runs after the synchronous handler and receives its output, so the two can be
                // chained.
                if (handler?.CustomAsyncHandler != null)
                {
                    var result = await handler.CustomAsyncHandler(server, notificationData);
                    notificationData = result;
                }
                // Clearing the action keeps a later check of the same intent from matching a
                // handler by its action again.
                intent.SetAction(null);
                //do not continue if any action is set
                if (intent.Action != null) return;

                var page = handler.OpenPage(server);
                // Main needs no navigation; other pages open only when the current root page is
                // the multiserver menu.
                if (page != ApplicationPages.Main)
                {
                    //Multiserver
                    var menuPage = Xamarin.Forms.Application.Current.MainPage as MenuPageMultiservers;
                    if (menuPage != null)
                        await menuPage.OpenPage(page, notificationData, server);
                }
            }
            catch (Exception ex) { Messager.LogError("[NOTICATIONS]", ex.Message); }
        }

        /// <summary>
        /// Utility to join associated data with the notification
        /// </summary>
        /// <param name="intent"></param>
        /// <param name="data"></param>
        /// <param name="serverId"></param>
        public static void SetNotificationData(this Intent intent, string data, string serverId = null)
        {
            // Nothing is attached, not even the server id, when data is null or empty.
            if (string.IsNullOrEmpty(data)) return;
            intent.PutExtra(KEY_NOTIFICATIONDATA, data);
            intent.PutExtra(KEY_NOTIFICATIONSERVER, serverId);
        }
    }
}
