/*
 * Lists the event codes a log entry can carry: alarm states, bit changes, user actions and a few
 * others. Each member's Description attribute holds the resource key for its display text.
 */
using ElvaTo.Helpers;

namespace ElvaTo.Logging.Const
{
    /// <summary>
    /// Event codes a log entry can carry: alarm events, bit changes and user actions.
    /// </summary>
    public enum LogSupportedEventCode
    {
        /// <summary>
        /// No explicit values are given, so AlarmOnNotAck is 0 and each later member is one more;
        /// inserting or reordering members changes the numbers of every member that follows.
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
        [Description(ResourceKey = "EnumAlarmProgramMasked")]
        AlarmProgramMasked,
        [Description(ResourceKey = "EnumAlarmVariableMasked")]
        AlarmVariableMasked,
        [Description(ResourceKey = "EnumAlarmUserMasked")]
        AlarmUserMasked,
        [Description(ResourceKey = "EnumAlarmExpressionMasked")]
        AlarmExpressionMasked,
        /// <summary>
        /// By position, AlarmOn is 11 and AlarmOff is 12, after the masked states.
        /// </summary>
        [Description(ResourceKey = "EnumAlarmOn")]
        AlarmOn,
        [Description(ResourceKey = "EnumAlarmOff")]
        AlarmOff,
        /// <summary>
        /// Bit events take 13 to 15.
        /// </summary>
        [Description(ResourceKey = "EnumBitChangeTo0")]
        BitChangeTo0,
        [Description(ResourceKey = "EnumBitChangeTo1")]
        BitChangeTo1,
        [Description(ResourceKey = "EnumBitUnavailable")]
        BitUnavailable,
        /// <summary>
        /// User actions take 16 to 20.
        /// </summary>
        [Description(ResourceKey = "EnumUserActionSendCommand")]
        UserActionSendCommand,
        [Description(ResourceKey = "EnumUserActionSendProgram")]
        UserActionSendProgram,
        [Description(ResourceKey = "EnumUserActionLogonLogoff")]
        UserActionLogonLogoff,
        [Description(ResourceKey = "EnumUserActionAlarmMaskUnmask")]
        UserActionAlarmMaskUnmask,
        [Description(ResourceKey = "EnumUserActionAlarmAcknowledgement")]
        UserActionAlarmAcknowledgement,
        [Description(ResourceKey = "EnumOpcUser")]
        OpcUser,
        /// <summary>
        /// Global6 to Global9 take 22 to 25; the enum gives them only resource keys.
        /// </summary>
        [Description(ResourceKey = "EnumGlobal6")]
        Global6,
        [Description(ResourceKey = "EnumGlobal7")]
        Global7,
        [Description(ResourceKey = "EnumGlobal8")]
        Global8,
        [Description(ResourceKey = "EnumGlobal9")]
        Global9
    }
}
