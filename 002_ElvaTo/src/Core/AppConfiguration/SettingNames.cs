/*
 * Collects the string keys that name settings, grouped by region. Every field's value is the same
 * text as its identifier, so SettingNames.X always equals the literal "X". These keys have no
 * section prefix, unlike the dotted keys such as "General.MaintenanceMode" that Restrictions reads
 * from the managed provider. The two key sets therefore are not interchangeable.
 */
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElvaTo.Core.AppConfiguration
{
    /// <summary>
    /// Serves only as a holder of static fields; an instance carries no data of its own.
    /// </summary>
    public struct SettingNames
	{
		#region Global
		/// <summary>
		/// The fields are static and not readonly, so assigning one changes that key for every
		/// reader in the process.
		/// </summary>
		public static string MaintenanceMode = "MaintenanceMode";
		#endregion

		#region Notifications

		/// <summary>
		/// Mute, contextual and boot behaviour, along with event selection, are kept as separate
		/// keys, one per toggle.
		/// </summary>
		public static string MuteMessagingNotifications = "MuteMessagingNotifications";
		public static string MuteAlarmNotifications = "MuteAlarmNotifications";
		public static string AlarmNotificationsOnBoot = "AlarmNotificationsOnBoot";
        public static string ContextualAlarms = "ContextualAlarms";
		public static string AlarmNotificationEvents = "AlarmNotificationEvents";

		#endregion

		#region AutoScan
		public static string AskNFC = "AskNFC";
		public static string AskBT = "AskBT";

        #endregion

		#region Expirations

		/// <summary>
		/// One shared default flag sits alongside a separate period key for each source kind:
		/// Wifis, Beacons, NFC, QRCodes and GPS.
		/// </summary>
		public static string UseDefaultExpirationPeriod = "UseDefaultExpirationPeriod";
		public static string ExpirationPeriodWifis = "ExpirationPeriodWifis";
		public static string ExpirationPeriodBeacons = "ExpirationPeriodBeacons";
		public static string ExpirationPeriodNFC = "ExpirationPeriodNFC";
		public static string ExpirationPeriodQRCodes = "ExpirationPeriodQRCodes";
		public static string ExpirationPeriodGPS = "ExpirationPeriodGPS";

		#endregion

		#region Localization
		public static string Language = "Language";
		public static string SvLanguage = "SvLanguage";
        #endregion

        #region Background Services
        public static string WifiScanInterval = "WifiScanInterval";
		public static string BeaconScanInterval = "BeaconScanInterval";
		public static string BeaconBetweenScanPeriod = "BeaconBetweenScanPeriod";

		public static string DefaultServer = "DefaultServer";

		public static string VarUpdatePeriod = "VarUpdatePeriod";

        public static string GeoTagsUpdatePeriod = "GeoTagsUpdatePeriod";

		public static string CurrentTheme = "CurrentTheme";



		public static string DoTracking = "DoTracking";

		/// <summary>
		/// Message, Tracking and Alarms each have three separate keys: Background, Foreground, and
		/// an unqualified PollingInterval.
		/// </summary>
		public static string MessageBackgroundPollingInterval = "MessageBackgroundPollingInterval";
		public static string MessageForegroundPollingInterval = "MessageForegroundPollingInterval";
		public static string MessagePollingInterval = "MessagePollingInterval";

		public static string MessageSubscriptionPollingInterval = "MessageSubscriptionPollingInterval";

		public static string MessageExpirationPeriodInHours = "MessageExpirationPeriodInHours";

		public static string TrackingBackgroundPollingInterval = "TrackingBackgroundPollingInterval";
		public static string TrackingForegroundPollingInterval = "TrackingForegroundPollingInterval";
		public static string TrackingPollingInterval = "TrackingPollingInterval";
		public static string TrackingMinimumDistance = "TrackingMinimumDistance";
		public static string TrackingMaximumTime = "TrackingMaximumTime";

		public static string AlarmsBackgroundPollingInterval = "AlarmsBackgroundPollingInterval";
		public static string AlarmsForegroundPollingInterval = "AlarmsForegroundPollingInterval";
		public static string AlarmsPollingInterval = "AlarmsPollingInterval";
		#endregion

		#region Financials
		public static string LogTimePreference = "LogTimePreference";
        #endregion

        #region Charting

        public static string TrendTimePreference = "TrendTimePreference";

        #endregion

        #region Logging
        /// <summary>
        /// Log and Alarm each get an Events key plus Min and Max level keys, six keys in all.
        /// </summary>
        public static string LogMaxLevel = "LogMaxLevel";
        public static string LogEvents = "LogEvents";
        public static string LogMinLevel = "LogMinLevel";
        public static string AlarmEvents = "AlarmEvents";
        public static string AlarmMaxLevel = "AlarmMaxLevel";
        public static string AlarmMinLevel = "AlarmMinLevel";
        #endregion

        #region FinancialLogList
        /// <summary>
        /// LogListName and LogFavorites are kept apart from the level keys in their own region.
        /// </summary>
        public static string LogListName = "LogListName";
        public static string LogFavorites = "LogFavorites";
        #endregion
        #region MessagingSettings
        public static string InvertedMessages = "InvertedMessages";
        #endregion
        #region AlarmingSettings
        public static string InvertedOrderAlarms = "InvertedOrderAlarms";
        #endregion

        #region AppSettings
        public static string PreventSleeping = "PreventSleeping";
        public static string AlarmNotificationsSound = "AlarmNotificationsSound";
        #endregion



        /// <summary>
        /// The three GCU keys (Date, Content and File) sit outside any region.
        /// </summary>
        public static string GCUAcceptedDate = "GCUAcceptedDate";
        public static string GCUAcceptedContent = "GCUAcceptedContent";
        public static string GCUAcceptedFile = "GCUAcceptedFile";

		#region Google App Center Custom Properties
		/// <summary>
		/// PushChats shares this region, although its name lacks the prefix of the three keys above
		/// it.
		/// </summary>
		public static string FirebaseAppVersionName = "FirebaseAppVersionName";
		public static string FirebaseAppVersionCode = "FirebaseAppVersionCode";
		public static string FirebaseAppVersionPackageName = "FirebaseAppVersionPackageName";
		public static string PushChats = "PushChats";
		#endregion

	}
}
