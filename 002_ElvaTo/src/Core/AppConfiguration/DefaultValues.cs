/*
 * Holds the application's default settings as members of a struct with no instance data. The const
 * fields are fixed at compile time and are copied into any code that reads them, so changing one
 * means rebuilding that code. The static fields start with the values shown, but they are shared
 * across the whole process and can be reassigned at run time.
 */
namespace ElvaTo.Core.AppConfiguration
{
    public struct DefaultValues
    {
        public const int EnvironmentUpdateInterval = 1000;
        public const bool UseDefaultExpirationPeriod = true;
        public const int ExpirationPeriodWifis = 60;
        public const int ExpirationPeriodBeacons = 35;
        public const int ExpirationPeriodNfc = 120;
        public const int ExpirationPeriodQrCodes = 120;
        public const int ExpirationPeriodGps = 60;
        /// <summary>
        /// The long constants are built as products, so 10 * 1000 is stored as 10000. Beacon timing
        /// uses 4000 and 3000.
        /// </summary>
        public const long WifiScanInterval = 10 * 1000;
        public const long BeaconBetweenScanPeriod = 4 * 1000;
        public const long BeaconScanInterval = 3 * 1000;
        public const int MessageExpirationPeriodInHours = 24;
        public const int MessageBackgroundPollingInterval = 10000;
        public const int MessageForegroundPollingInterval = 3000;
        public const int MessageSubscriptionPollingInterval = 1440;
        /// <summary>
        /// The background value evaluates to 60000, which is sixty times the foreground value of
        /// 1000.
        /// </summary>
        public const int TrackingBackgroundPollingInterval = 1000 * 60;
        public const int TrackingForegroundPollingInterval = 1000;
        public const double TrackingMinimumDistance = 1.5;
        public const int TrackingMaximumTime = 30;
        public const int AlarmsBackgroundPollingInterval = 30;
        public const int AlarmsForegroundPollingInterval = 5;
        /// <summary>
        /// Unlike the constants above, these are mutable statics. Assigning one changes it for
        /// every reader, and nothing here guards concurrent writes.
        /// </summary>
        public static string CurrentTheme = "";
        public static int VarUpdatePeriod = 2;
        public static int GeoTagsUpdatePeriod = 3 * 60 * 1000;
        public static bool DoTracking = true;
        public static bool MaintenanceMode = false;
        public static bool MuteMessagingNotifications = false;
        public static bool MuteAlarmNotifications = false;
        public static bool AlarmNotificationsOnBoot = true;
        public static bool ContextualAlarms = true;
        public static bool AskNFC = true;
        public static bool AskBT = true;
        /// <summary>
        /// The alarm level bounds 0 and 29 match the log level bounds below.
        /// </summary>
        public static int AlarmMinLevel = 0;
        public static int AlarmMaxLevel = 29;
        public static string AlarmNotificationEvents = "";
        public static int LogMinLevel = 0;
        public static int LogMaxLevel = 29;
        /// <summary>
        /// This is a single pipe-delimited string of 21 event names, not a collection. Readers must
        /// split it on '|' to get the individual entries.
        /// </summary>
        public static string LogEvents = "BitChangeTo0|BitChangeTo1|BitUnavailable|AlarmOnNotAck|AlarmOffNotAck|AlarmOnAck|AlarmOffAck|AlarmUnavailable|AlarmOn|AlarmOff|AlarmNotAccessible|AlarmInhibited|AlarmProgramMasked|AlarmVariableMasked|AlarmUserMasked|AlarmExpressionMasked|UserActionSendCommand|UserActionAlarmAcknowledgement|UserActionAlarmMaskUnmask|UserActionLogonLogoff|UserActionSendProgram";
        public static string LogListName = "Logs_Maint";
        public static string TimespanSelectionPreference = "2min";
        public const string TimePreferenceLog = "";
        public const string TimePreferenceTrend = "";
        public static bool InvertedMessages = false;
        public static bool InvertedOrderAlarms = false;
        public static bool PreventSleeping = true;
        public static string AlarmNotificationsSound = "";
        public const string Language = "en";
        public const string DefaultServer = "";
    }
}
