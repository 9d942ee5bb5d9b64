/*
 * Holds the app's configuration in one static class. Properties the app head sets at start are
 * plain in-memory values that are lost when the process ends. User settings read and write
 * Xamarin.Essentials Preferences through Get and Set. Many of their getters first take the
 * matching Restrictions value when it is non-null, then the stored preference, then DefaultValues.
 * Chat routing of alarm notifications is kept as one JSON dictionary under a single preference
 * key.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ElvaTo.Core.AppConfiguration
{
    /// <summary>
    /// The app's configuration: what the head sets at start, and the user's settings, kept in the
    /// preferences under their SettingNames and overridden by managed configuration (Restrictions).
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// A shared counter that only GetFrameNumber changes.
        /// </summary>
        private static int _frameNumber;

        /// <summary>
        /// Preferences returns defaultValue when the key has never been stored.
        /// </summary>
        private static T Get<T>(string key, T defaultValue) => Preferences.Get(key, defaultValue);

        private static void Set<T>(string key, T value) => Preferences.Set(key, value);

        #region Set by the app head

        /// <summary>
        /// The properties in this region are not persisted; the head must set them again on every
        /// start.
        /// </summary>
        public static string ClientDisplayName { get; set; }
        public static string ClientID { get; set; }
        public static string ClientPrivateKey { get; set; }
        public static string ClientSecret { get; set; }
        public static AppCounters AppCounter { get; set; }
        public static bool UsesAlarmingServices { get; set; }
        public static bool UsesLocationsServices { get; set; }
        public static bool UsesMessagingServices { get; set; }
        public static string VersionName { get; set; }
        /// <summary>
        /// With a ClientDisplayName of "App" and a VersionName of "2.1", this gives "App 2.1", and
        /// VersionText gives "v2.1".
        /// </summary>
        public static string FullVersionName => $"{ClientDisplayName} {VersionName}";
        public static string VersionText => $"v{VersionName}";
        public static string DefaultAlias { get; set; }
        public static string DefaultHostname { get; set; }
        public static bool DisplayAccountsPage { get; set; } = true;
        public static bool MultiserverMenus { get; set; } = true;
        /// <summary>
        /// The {0} placeholder is where a value is put into the file name. The fallback name has no
        /// placeholder.
        /// </summary>
        public static string ClientGCUFileFormat { get; set; } = "GCU_{0}.md";
        public static string ClientGCUFallbackFormat { get; set; } = "GCU.md";
        public static string ClientThirdPartyNoticesFileName { get; set; } = "ThirdPartyNotices.md";
        public static bool IsLightTheme { get; set; } = true;
        public static string FirebaseToken { get; set; }
        public static string FirebaseAppVersionName { get; set; }
        public static string FirebaseAppVersionCode { get; set; }
        public static string FirebaseAppVersionPackageName { get; set; }

        public const double Epsilon = 1e-9;
        public const int GarlatiaMaxRowsCount = 5;
        /// <summary>
        /// How often old messages are cleared, in milliseconds (one hour).
        /// </summary>
        public const long MessageClearingInterval = 60 * 60 * 1000;

        /// <summary>
        /// A new number for each call, to tie the log lines of one request together.
        /// </summary>
        public static int GetFrameNumber() => Interlocked.Increment(ref _frameNumber);

        #endregion

        #region User settings

        /// <summary>
        /// In this region, a setter always writes the preference. When a Restrictions value is
        /// non-null, the getter returns that value instead, so a value the user writes does not
        /// show until the restriction is cleared.
        /// </summary>
        public static bool MaintenanceMode { get => Restrictions.MaintenanceMode ?? Get(SettingNames.MaintenanceMode, DefaultValues.MaintenanceMode); set => Set(SettingNames.MaintenanceMode, value); }
        public static bool MuteMessagingNotifications { get => Restrictions.MuteMessagingNotifications ?? Get(SettingNames.MuteMessagingNotifications, DefaultValues.MuteMessagingNotifications); set => Set(SettingNames.MuteMessagingNotifications, value); }
        public static bool MuteAlarmNotifications { get => Restrictions.MuteAlarmNotifications ?? Get(SettingNames.MuteAlarmNotifications, DefaultValues.MuteAlarmNotifications); set => Set(SettingNames.MuteAlarmNotifications, value); }
        /// <summary>
        /// This setting has no Restrictions override, so only the preference or the default
        /// applies.
        /// </summary>
        public static bool AlarmNotificationsOnBoot { get => Get(SettingNames.AlarmNotificationsOnBoot, DefaultValues.AlarmNotificationsOnBoot); set => Set(SettingNames.AlarmNotificationsOnBoot, value); }
        public static bool ContextualAlarms { get => Restrictions.ContextualAlarms ?? Get(SettingNames.ContextualAlarms, DefaultValues.ContextualAlarms); set => Set(SettingNames.ContextualAlarms, value); }
        public static bool UseDefaultExpirationPeriod { get => Get(SettingNames.UseDefaultExpirationPeriod, DefaultValues.UseDefaultExpirationPeriod); set => Set(SettingNames.UseDefaultExpirationPeriod, value); }
        public static int ExpirationPeriodWifis { get => Get(SettingNames.ExpirationPeriodWifis, DefaultValues.ExpirationPeriodWifis); set => Set(SettingNames.ExpirationPeriodWifis, value); }
        public static int ExpirationPeriodBeacons { get => Get(SettingNames.ExpirationPeriodBeacons, DefaultValues.ExpirationPeriodBeacons); set => Set(SettingNames.ExpirationPeriodBeacons, value); }
        public static int ExpirationPeriodNfc { get => Get(SettingNames.ExpirationPeriodNFC, DefaultValues.ExpirationPeriodNfc); set => Set(SettingNames.ExpirationPeriodNFC, value); }
        public static int ExpirationPeriodQrCodes { get => Get(SettingNames.ExpirationPeriodQRCodes, DefaultValues.ExpirationPeriodQrCodes); set => Set(SettingNames.ExpirationPeriodQRCodes, value); }
        public static int ExpirationPeriodGps { get => Get(SettingNames.ExpirationPeriodGPS, DefaultValues.ExpirationPeriodGps); set => Set(SettingNames.ExpirationPeriodGPS, value); }
        public static long WifiScanInterval { get => Get(SettingNames.WifiScanInterval, DefaultValues.WifiScanInterval); set => Set(SettingNames.WifiScanInterval, value); }
        public static long BeaconScanInterval { get => Get(SettingNames.BeaconScanInterval, DefaultValues.BeaconScanInterval); set => Set(SettingNames.BeaconScanInterval, value); }
        public static long BeaconBetweenScanPeriod { get => Get(SettingNames.BeaconBetweenScanPeriod, DefaultValues.BeaconBetweenScanPeriod); set => Set(SettingNames.BeaconBetweenScanPeriod, value); }
        public static int VarUpdatePeriod { get => Restrictions.VarUpdatePeriod ?? Get(SettingNames.VarUpdatePeriod, DefaultValues.VarUpdatePeriod); set => Set(SettingNames.VarUpdatePeriod, value); }
        public static int GeoTagsUpdatePeriod { get => Get(SettingNames.GeoTagsUpdatePeriod, DefaultValues.GeoTagsUpdatePeriod); set => Set(SettingNames.GeoTagsUpdatePeriod, value); }
        public static string CurrentTheme { get => Restrictions.Theme ?? Get(SettingNames.CurrentTheme, DefaultValues.CurrentTheme); set => Set(SettingNames.CurrentTheme, value); }
        public static int MessageBackgroundPollingInterval { get => Restrictions.MessageBackgroundPollingInterval ?? Get(SettingNames.MessageBackgroundPollingInterval, DefaultValues.MessageBackgroundPollingInterval); set => Set(SettingNames.MessageBackgroundPollingInterval, value); }
        public static int MessageForegroundPollingInterval { get => Restrictions.MessageForegroundPollingInterval ?? Get(SettingNames.MessageForegroundPollingInterval, DefaultValues.MessageForegroundPollingInterval); set => Set(SettingNames.MessageForegroundPollingInterval, value); }
        /// <summary>
        /// Unlike the background and foreground intervals, this one has no Restrictions override,
        /// and its default is the foreground default. The same holds for TrackingPollingInterval
        /// and AlarmsPollingInterval.
        /// </summary>
        public static int MessagePollingInterval { get => Get(SettingNames.MessagePollingInterval, DefaultValues.MessageForegroundPollingInterval); set => Set(SettingNames.MessagePollingInterval, value); }
        public static int MessageExpirationPeriodInHours { get => Restrictions.MessageExpirationPeriodInHours ?? Get(SettingNames.MessageExpirationPeriodInHours, DefaultValues.MessageExpirationPeriodInHours); set => Set(SettingNames.MessageExpirationPeriodInHours, value); }
        public static int TrackingBackgroundPollingInterval { get => Restrictions.TrackingBackgroundPollingInterval ?? Get(SettingNames.TrackingBackgroundPollingInterval, DefaultValues.TrackingBackgroundPollingInterval); set => Set(SettingNames.TrackingBackgroundPollingInterval, value); }
        public static int TrackingForegroundPollingInterval { get => Restrictions.TrackingForegroundPollingInterval ?? Get(SettingNames.TrackingForegroundPollingInterval, DefaultValues.TrackingForegroundPollingInterval); set => Set(SettingNames.TrackingForegroundPollingInterval, value); }
        public static int TrackingPollingInterval { get => Get(SettingNames.TrackingPollingInterval, DefaultValues.TrackingForegroundPollingInterval); set => Set(SettingNames.TrackingPollingInterval, value); }
        public static double TrackingMinimumDistance { get => Restrictions.TrackingMinimumDistance ?? Get(SettingNames.TrackingMinimumDistance, DefaultValues.TrackingMinimumDistance); set => Set(SettingNames.TrackingMinimumDistance, value); }
        public static int TrackingMaximumTime { get => Restrictions.TrackingMaximumTime ?? Get(SettingNames.TrackingMaximumTime, DefaultValues.TrackingMaximumTime); set => Set(SettingNames.TrackingMaximumTime, value); }
        /// <summary>
        /// Only the foreground alarm interval can be overridden by Restrictions; the background one
        /// cannot.
        /// </summary>
        public static int AlarmsBackgroundPollingInterval { get => Get(SettingNames.AlarmsBackgroundPollingInterval, DefaultValues.AlarmsBackgroundPollingInterval); set => Set(SettingNames.AlarmsBackgroundPollingInterval, value); }
        public static int AlarmsForegroundPollingInterval { get => Restrictions.AlarmsForegroundPollingInterval ?? Get(SettingNames.AlarmsForegroundPollingInterval, DefaultValues.AlarmsForegroundPollingInterval); set => Set(SettingNames.AlarmsForegroundPollingInterval, value); }
        public static int AlarmsPollingInterval { get => Get(SettingNames.AlarmsPollingInterval, DefaultValues.AlarmsForegroundPollingInterval); set => Set(SettingNames.AlarmsPollingInterval, value); }
        /// <summary>
        /// The default comes from DefaultValues.TimePreferenceLog, and the trend setting below uses
        /// TimePreferenceTrend.
        /// </summary>
        public static string LogTimePreference { get => Restrictions.LogTimePreference ?? Get(SettingNames.LogTimePreference, DefaultValues.TimePreferenceLog); set => Set(SettingNames.LogTimePreference, value); }
        public static string TrendTimePreference { get => Restrictions.TrendTimePreference ?? Get(SettingNames.TrendTimePreference, DefaultValues.TimePreferenceTrend); set => Set(SettingNames.TrendTimePreference, value); }
        public static bool InvertedMessages { get => Restrictions.InvertedMessages ?? Get(SettingNames.InvertedMessages, DefaultValues.InvertedMessages); set => Set(SettingNames.InvertedMessages, value); }
        public static bool InvertedOrderAlarms { get => Restrictions.InvertedOrderAlarms ?? Get(SettingNames.InvertedOrderAlarms, DefaultValues.InvertedOrderAlarms); set => Set(SettingNames.InvertedOrderAlarms, value); }
        public static bool PreventSleeping { get => Get(SettingNames.PreventSleeping, DefaultValues.PreventSleeping); set => Set(SettingNames.PreventSleeping, value); }
        public static string AlarmNotificationsSound { get => Get(SettingNames.AlarmNotificationsSound, DefaultValues.AlarmNotificationsSound); set => Set(SettingNames.AlarmNotificationsSound, value); }

        #endregion

        #region Terms of use

        /// <summary>
        /// Returns DateTime.MinValue when the terms were never accepted.
        /// </summary>
        public static DateTime GCUAcceptedDate { get => Get(SettingNames.GCUAcceptedDate, DateTime.MinValue); set => Set(SettingNames.GCUAcceptedDate, value); }
        public static string GCUAcceptedContent { get => Get<string>(SettingNames.GCUAcceptedContent, null); set => Set(SettingNames.GCUAcceptedContent, value); }
        public static string GCUAcceptedFile { get => Get<string>(SettingNames.GCUAcceptedFile, null); set => Set(SettingNames.GCUAcceptedFile, value); }
        /// <summary>
        /// Acceptance depends only on stored content being non-empty; the date and file are not
        /// checked.
        /// </summary>
        public static bool IsGCUAccepted => !string.IsNullOrEmpty(GCUAcceptedContent);

        #endregion

        #region Alarm notifications routed to a chat

        /// <summary>
        /// Every read deserializes a fresh copy, so a change only lasts once the whole dictionary
        /// is assigned back. A missing key reads as "{}" and so as an empty dictionary. Stored JSON
        /// of null also falls back to an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> PushChats
        {
            get => JsonConvert.DeserializeObject<Dictionary<string, string>>(Get(SettingNames.PushChats, "{}")) ?? new Dictionary<string, string>();
            set => Set(SettingNames.PushChats, JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Routes the alarm notifications of a server to a chat; a null chat routes them back.
        /// </summary>
        public static void OverwriteAlarmNotifications(string chatId, string serverId)
        {
            // A null server id is ignored, because a Dictionary key cannot be null.
            if (serverId == null)
                return;
            var chats = PushChats;
            // Removing a server that has no route is a no-op, but the map is still written back.
            if (chatId == null)
                chats.Remove(serverId);
            else
                chats[serverId] = chatId;
            // Without this write-back, the change would be lost, because the getter returns a
            // copy.
            PushChats = chats;
        }

        /// <summary>
        /// True when the alarms of the server go to a chat; appId is that chat.
        /// </summary>
        public static bool IsAlarmNotificationOverwritten(string serverId, out string appId)
        {
            // appId stays null when the server has no route.
            appId = null;
            // The null check comes first because TryGetValue throws on a null key.
            return serverId != null && PushChats.TryGetValue(serverId, out appId);
        }

        #endregion
    }
}
