/*
 * Holds process-wide overrides and edit permissions for app settings, filled once from an optional
 * managed configuration provider. Most settings pair a nullable value, where null means no
 * override was supplied, with a bool Enabled flag that defaults to true so the setting stays
 * editable. LoadManagedConfiguration reads each value under a dotted section key. After a complete
 * load it latches, so later calls return at once. Settings pages read the Enabled flags, as
 * GeneralSettingsPage does for its cells.
 */
namespace ElvaTo.Core.AppConfiguration
{
    public static class Restrictions
    {
		#region General

		/// <summary>
		/// This is a compile-time constant, unlike the DefaultAccount properties below, which can
		/// be reassigned and are overwritten by a load.
		/// </summary>
		public const string DefaultAccountId = "default";

		/// <summary>
		/// Each DefaultAccount value stays null until a load with a provider. Any null the provider
		/// returns is stored unchanged.
		/// </summary>
		public static string DefaultAccountAlias { get; set; } = null;
		public static string DefaultAccountPort { get; set; } = null;
		public static string DefaultAccountHost { get; set; } = null;
		public static string DefaultAccountUser { get; set; } = null;
		public static string DefaultAccountPass { get; set; } = null;
		/// <summary>
		/// Declared bool? so that "not supplied" stays distinct from an explicit false.
		/// </summary>
		public static bool? DefaultAccountReadOnly { get; set; } = null;
		public static bool? DefaultAccountIgnoreCertificateErrors { get; set; } = null;


		/// <summary>
		/// Permission flags start true, so they only restrict once the provider returns false for
		/// their key.
		/// </summary>
		public static bool IgnoreCertificateErrorsEnabled { get; set; } = true;
		public static bool CanAddAccounts { get; set; } = true;

		/// <summary>
		/// MaintenanceMode is the override value, and MaintenanceModeEnabled decides whether the
		/// user may change it. When it is false, GeneralSettingsPage disables its switch and
		/// ignores changes.
		/// </summary>
		public static bool? MaintenanceMode { get; set; } = null;
		public static bool MaintenanceModeEnabled { get; set; } = true;

		/// <summary>
		/// LoadManagedConfiguration does not assign these two, so they start null and change only
		/// by direct assignment.
		/// </summary>
		public static string Language { get; set; } = null;
		public static string Theme { get; set; } = null;

		public static int? VarUpdatePeriod { get; set; } = null;
		public static bool VarUpdatePeriodEnabled { get; set; } = true;

		public static string LogTimePreference { get; set; } = null;
		public static bool LogTimePreferenceEnabled { get; set; } = true;
		public static string TrendTimePreference { get; set; } = null;
		public static bool TrendTimePreferenceEnabled { get; set; } = true;

		#endregion


		#region Alarms

		/// <summary>
		/// Alarm settings are read from keys prefixed "Alarms.", for example
		/// "Alarms.MuteAlarmNotifications".
		/// </summary>
		public static bool? MuteAlarmNotifications { get; set; } = null;
		public static bool MuteAlarmNotificationsEnabled { get; set; } = true;

		public static bool? InvertedOrderAlarms { get; set; } = null;
		public static bool InvertedOrderAlarmsEnabled { get; set; } = true;

		public static bool? ContextualAlarms { get; set; } = null;
		public static bool ContextualAlarmsEnabled { get; set; } = true;

		/// <summary>
		/// The provider's integer is stored unchanged; no unit conversion or range check happens in
		/// this class.
		/// </summary>
		public static int? AlarmsForegroundPollingInterval { get; set; } = null;
		public static bool AlarmsForegroundPollingIntervalEnabled { get; set; } = true;

		#endregion


		#region Messaging

		public static bool? MuteMessagingNotifications { get; set; } = null;
		public static bool MuteMessagingNotificationsEnabled { get; set; } = true;

		public static bool? InvertedMessages { get; set; } = null;
		public static bool InvertedMessagesEnabled { get; set; } = true;

		public static int? MessageForegroundPollingInterval { get; set; } = null;
		public static bool MessageForegroundPollingIntervalEnabled { get; set; } = true;

		public static int? MessageBackgroundPollingInterval { get; set; } = null;
		public static bool MessageBackgroundPollingIntervalEnabled { get; set; } = true;

		public static int? MessageExpirationPeriodInHours { get; set; } = null;
		public static bool MessageExpirationPeriodInHoursEnabled { get; set; } = true;

		#endregion


		#region Location

		/// <summary>
		/// This setting has only an Enabled flag and no matching nullable value.
		/// </summary>
		public static bool UseDefaultExpirationPeriodEnabled { get; set; } = true;

		public static int? TrackingForegroundPollingInterval { get; set; } = null;
		public static bool TrackingForegroundPollingIntervalEnabled { get; set; } = true;

		public static int? TrackingBackgroundPollingInterval { get; set; } = null;
		public static bool TrackingBackgroundPollingIntervalEnabled { get; set; } = true;

		/// <summary>
		/// Declared double? but loaded through GetIntValue and a cast, so a managed value can carry
		/// only whole numbers. For example, 25 becomes 25.0, and null stays null.
		/// </summary>
		public static double? TrackingMinimumDistance { get; set; } = null;
		public static bool TrackingMinimumDistanceEnabled { get; set; } = true;

		public static int? TrackingMaximumTime { get; set; } = null;
		public static bool TrackingMaximumTimeEnabled { get; set; } = true;

		#endregion


		#region MDM

		private static bool loaded = false;

		/// <summary>
		/// Returns immediately after a completed load. If no provider is registered, it logs a
		/// trace and returns without setting loaded, so a later call tries again.
		/// </summary>
		public static void LoadManagedConfiguration()
		{
			if (loaded) return;

			var configProvider = Net.Shared.Kernel.Get<Interfaces.IManagedConfigurationProvider>(false);
			
			if (configProvider == null)
			{
                Net.Shared.Helpers.Messager.LogTrace("[MDM]", $"ManagedConfigurationProvider is not defined");

				return;
			}

			// Set overriding settings

			DefaultAccountAlias = configProvider.GetStringValue("Accounts.Default.DefaultAccountAlias");
			// Each value property takes the provider result directly, so a missing key leaves it
			// null and clears any override a caller set earlier.
			DefaultAccountPort = configProvider.GetStringValue("Accounts.Default.DefaultAccountPort");
			DefaultAccountHost = configProvider.GetStringValue("Accounts.Default.DefaultAccountHost");
			DefaultAccountUser = configProvider.GetStringValue("Accounts.Default.DefaultAccountUser");
			DefaultAccountPass = configProvider.GetStringValue("Accounts.Default.DefaultAccountPass");
			DefaultAccountReadOnly = configProvider.GetBoolValue("Accounts.Default.DefaultAccountReadOnly");
			DefaultAccountIgnoreCertificateErrors = configProvider.GetBoolValue("Accounts.Default.DefaultAccountIgnoreCertificateErrors");

			// The "?? true" keeps the permission on when the provider returns null for the key.
			// The value properties keep that null instead.
			IgnoreCertificateErrorsEnabled = configProvider.GetBoolValue("Accounts.IgnoreCertificateErrorsEnabled") ?? true;
			CanAddAccounts = configProvider.GetBoolValue("Accounts.CanAddAccounts") ?? true;

			MaintenanceMode = configProvider.GetBoolValue("General.MaintenanceMode");
			MaintenanceModeEnabled = configProvider.GetBoolValue("General.MaintenanceModeEnabled") ?? true;
			VarUpdatePeriod = configProvider.GetIntValue("General.VarUpdatePeriod");
			VarUpdatePeriodEnabled = configProvider.GetBoolValue("General.VarUpdatePeriodEnabled") ?? true;
			LogTimePreference = configProvider.GetStringValue("General.LogTimePreference");
			LogTimePreferenceEnabled = configProvider.GetBoolValue("General.LogTimePreferenceEnabled") ?? true;
			TrendTimePreference = configProvider.GetStringValue("General.TrendTimePreference");
			TrendTimePreferenceEnabled = configProvider.GetBoolValue("General.TrendTimePreferenceEnabled") ?? true;

			MuteAlarmNotifications = configProvider.GetBoolValue("Alarms.MuteAlarmNotifications");
			MuteAlarmNotificationsEnabled = configProvider.GetBoolValue("Alarms.MuteAlarmNotificationsEnabled") ?? true;
			InvertedOrderAlarms = configProvider.GetBoolValue("Alarms.InvertedOrderAlarms");
			InvertedOrderAlarmsEnabled = configProvider.GetBoolValue("Alarms.InvertedOrderAlarmsEnabled") ?? true;
			ContextualAlarms = configProvider.GetBoolValue("Alarms.ContextualAlarms");
			ContextualAlarmsEnabled = configProvider.GetBoolValue("Alarms.ContextualAlarmsEnabled") ?? true;
			AlarmsForegroundPollingInterval = configProvider.GetIntValue("Alarms.AlarmsForegroundPollingInterval");
			AlarmsForegroundPollingIntervalEnabled = configProvider.GetBoolValue("Alarms.AlarmsForegroundPollingIntervalEnabled") ?? true;

			MuteMessagingNotifications = configProvider.GetBoolValue("Messaging.MuteMessagingNotifications");
			MuteMessagingNotificationsEnabled = configProvider.GetBoolValue("Messaging.MuteMessagingNotificationsEnabled") ?? true;
			InvertedMessages = configProvider.GetBoolValue("Messaging.InvertedMessages");
			InvertedMessagesEnabled = configProvider.GetBoolValue("Messaging.InvertedMessagesEnabled") ?? true;
			MessageForegroundPollingInterval = configProvider.GetIntValue("Messaging.MessageForegroundPollingInterval");
			MessageForegroundPollingIntervalEnabled = configProvider.GetBoolValue("Messaging.MessageForegroundPollingIntervalEnabled") ?? true;
			MessageBackgroundPollingInterval = configProvider.GetIntValue("Messaging.MessageBackgroundPollingInterval");
			MessageBackgroundPollingIntervalEnabled = configProvider.GetBoolValue("Messaging.MessageBackgroundPollingIntervalEnabled") ?? true;
			MessageExpirationPeriodInHours = configProvider.GetIntValue("Messaging.MessageExpirationPeriodInHours");
			MessageExpirationPeriodInHoursEnabled = configProvider.GetBoolValue("Messaging.MessageExpirationPeriodInHoursEnabled") ?? true;

			UseDefaultExpirationPeriodEnabled = configProvider.GetBoolValue("Location.UseDefaultExpirationPeriodEnabled") ?? true;
			TrackingForegroundPollingInterval = configProvider.GetIntValue("Location.TrackingForegroundPollingInterval");
			TrackingForegroundPollingIntervalEnabled = configProvider.GetBoolValue("Location.TrackingForegroundPollingIntervalEnabled") ?? true;
			TrackingBackgroundPollingInterval = configProvider.GetIntValue("Location.TrackingBackgroundPollingInterval");
			TrackingBackgroundPollingIntervalEnabled = configProvider.GetBoolValue("Location.TrackingBackgroundPollingIntervalEnabled") ?? true;
			TrackingMinimumDistance = (double?)configProvider.GetIntValue("Location.TrackingMinimumDistance");
			TrackingMinimumDistanceEnabled = configProvider.GetBoolValue("Location.TrackingMinimumDistanceEnabled") ?? true;
			TrackingMaximumTime = configProvider.GetIntValue("Location.TrackingMaximumTime");
			TrackingMaximumTimeEnabled = configProvider.GetBoolValue("Location.TrackingMaximumTimeEnabled") ?? true;

			// This latch is set last, so if the provider throws partway through, loaded stays
			// false. The next call then rereads every key and overwrites the values already
			// assigned.
			loaded = true;
		}

		#endregion


	}
}
