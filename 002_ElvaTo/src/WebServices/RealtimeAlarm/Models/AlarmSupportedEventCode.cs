/*
 * Lists 14 alarm event states with implicit values 0 to 13. Each member carries a Description
 * attribute whose ResourceKey is "Enum" followed by the member name, so renaming a member and its
 * key must be done together to keep them matched.
 */
using ElvaTo.Helpers;

namespace ElvaTo.WebServices.RealtimeAlarm.Models
{
    /// <summary>
    /// Describe the different event code that has an alarm
    /// </summary>
    public enum AlarmSupportedEventCode
	{
        /// <summary>
        /// The first four members pair on/off with acknowledged or not, taking values 0 to 3 with
        /// the on state before the off state in each pair.
        /// </summary>
        [Description(ResourceKey = "EnumAlarmOnNotAck")]
        AlarmOnNotAck,
        [Description(ResourceKey = "EnumAlarmOffNotAck")]
        AlarmOffNotAck,
        [Description(ResourceKey = "EnumAlarmOnAck")]
        AlarmOnAck,
        [Description(ResourceKey = "EnumAlarmOffAck")]
        AlarmOffAck,
        [Description(ResourceKey = "EnumAlarmUnavailable")]
        AlarmUnavailable,
        [Description(ResourceKey = "EnumAlarmNotAccessible")]
        AlarmNotAccessible,
        [Description(ResourceKey = "EnumAlarmInhibited")]
        AlarmInhibited,
        /// <summary>
        /// Masking is split by source into four members, ProgramMasked through ExpressionMasked,
        /// with values 7 to 10.
        /// </summary>
        [Description(ResourceKey = "EnumAlarmProgramMasked")]
        AlarmProgramMasked,
        [Description(ResourceKey = "EnumAlarmVariableMasked")]
        AlarmVariableMasked,
        [Description(ResourceKey = "EnumAlarmUserMasked")]
        AlarmUserMasked,
        [Description(ResourceKey = "EnumAlarmExpressionMasked")]
        AlarmExpressionMasked,
        [Description(ResourceKey = "EnumAlarmTakenIntoAccount")]
        AlarmTakenIntoAccount,
        /// <summary>
        /// AlarmOn and AlarmOff, values 12 and 13, name no acknowledgement state, unlike the first
        /// four members.
        /// </summary>
        [Description(ResourceKey = "EnumAlarmOn")]
        AlarmOn,
        [Description(ResourceKey = "EnumAlarmOff")]
        AlarmOff
	}
}
