/*
 * Holds string constants for parameter keys in two static classes. GeoParameterKeys has keys for
 * tiles, mimics, branches, symbols, variables, alarms, log lists, user actions and chats.
 * GeoTrendCurveParameterKeys has seven curve keys. Nothing here reads or writes parameters; each
 * key simply has one spelling that other code refers to by name. Because the members are const,
 * their values are copied into each compiled caller, so an edited literal reaches another assembly
 * only after that assembly is rebuilt.
 */
namespace ElvaTo.Models.Parameters
{
    /// <summary>
    /// Most literals are camelCase, but the VariableType through ConfirmationLang1 group is
    /// PascalCase. Use the constant instead of retyping a key, since a retyped key with different
    /// casing is a different string.
    /// </summary>
    public static class GeoParameterKeys
    {
        public const string Url = "url";
        public const string Value = "value";
        /// <summary>
        /// The constant name and its literal differ here: Image holds "img", so searching for the
        /// literal "image" will not find its uses.
        /// </summary>
        public const string Image = "img";

        public const string TileWidth = "tileWidth";
        public const string TileHeight = "tileHeight";
        public const string TileX = "tileX";
        public const string TileY = "tileY";
        /// <summary>
        /// TileDisplayTitle breaks the tile prefix pattern: its literal is "displayTitle", not
        /// "tileDisplayTitle".
        /// </summary>
        public const string TileDisplayTitle = "displayTitle";
        public const string TileValue = "tileValue";
        public const string TileImage = "tileImage";
        public const string TileImageOff = "tileImageOff";
        /// <summary>
        /// The literal keeps the uppercase NS at its end, exactly as in the constant name.
        /// </summary>
        public const string TileImageNS = "tileImageNS";
        public const string TileVariable = "tileVariable";
        public const string TileForeground = "tileForeground";
        public const string TileBackground = "tileBackground";
        public const string TileBackground2 = "tileBackground2";
        public const string TileSymbol = "tileSymbol";
        public const string TileBranch = "tileBranch";
        /// <summary>
        /// There are eight numbered image keys, TileImage1 to TileImage8. The Reg Enabled and Reg
        /// Value sets below also run from 1 to 8, so each number appears once per set, as in
        /// TileImage3, TileImageOnReg3Enabled and TileImageOnReg3Value.
        /// </summary>
        public const string TileImage1 = "tileImage1";
        public const string TileImage2 = "tileImage2";
        public const string TileImage3 = "tileImage3";
        public const string TileImage4 = "tileImage4";
        public const string TileImage5 = "tileImage5";
        public const string TileImage6 = "tileImage6";
        public const string TileImage7 = "tileImage7";
        public const string TileImage8 = "tileImage8";
        /// <summary>
        /// Each Enabled key has a Value key with the same number further down. Adding a ninth slot
        /// takes a new constant in all three numbered sets to keep them the same length.
        /// </summary>
        public const string TileImageOnReg1Enabled = "tileImageOnReg1Enabled";
        public const string TileImageOnReg2Enabled = "tileImageOnReg2Enabled";
        public const string TileImageOnReg3Enabled = "tileImageOnReg3Enabled";
        public const string TileImageOnReg4Enabled = "tileImageOnReg4Enabled";
        public const string TileImageOnReg5Enabled = "tileImageOnReg5Enabled";
        public const string TileImageOnReg6Enabled = "tileImageOnReg6Enabled";
        public const string TileImageOnReg7Enabled = "tileImageOnReg7Enabled";
        public const string TileImageOnReg8Enabled = "tileImageOnReg8Enabled";
        public const string TileImageOnReg1Value = "tileImageOnReg1Value";
        public const string TileImageOnReg2Value = "tileImageOnReg2Value";
        public const string TileImageOnReg3Value = "tileImageOnReg3Value";
        public const string TileImageOnReg4Value = "tileImageOnReg4Value";
        public const string TileImageOnReg5Value = "tileImageOnReg5Value";
        public const string TileImageOnReg6Value = "tileImageOnReg6Value";
        public const string TileImageOnReg7Value = "tileImageOnReg7Value";
        public const string TileImageOnReg8Value = "tileImageOnReg8Value";

        public const string Mimic = "mimic";
        public const string Branch = "branch";
        public const string Symbol = "symbol";

        /// <summary>
        /// Unlike the neighbouring keys, the literals from VariableType through ConfirmationLang1
        /// start with an uppercase letter, and each literal equals its constant name.
        /// </summary>
        public const string VariableType = "VariableType";
        public const string ChangeType = "ChangeType";
        public const string SendingMode = "SendingMode";
        public const string Confirmation = "Confirmation";
        /// <summary>
        /// The language variants are numbered from 0, giving two keys next to the plain
        /// Confirmation key.
        /// </summary>
        public const string ConfirmationLang0 = "ConfirmationLang0";
        public const string ConfirmationLang1 = "ConfirmationLang1";
        /// <summary>
        /// From Program on, the literals return to a lowercase first letter.
        /// </summary>
        public const string Program = "program";
        public const string Function = "function";
        public const string Arguments = "arguments";
        public const string Variable = "variable";

        public const string Domain = "domain";
        public const string Nature = "nature";
        public const string MinLevel = "minLevel";
        public const string MaxLevel = "maxLevel";
        /// <summary>
        /// Twelve alarm-state keys run from AlarmOnNotAck to AlarmMaintenance. The first four cover
        /// on and off, each paired with not acknowledged and acknowledged.
        /// </summary>
        public const string AlarmOnNotAck = "alarmOnNotAck";
        public const string AlarmOffNotAck = "alarmOffNotAck";
        public const string AlarmOnAck = "alarmOnAck";
        public const string AlarmOffAck = "alarmOffAck";
        public const string AlarmUnavailable = "alarmUnavailable";
        public const string AlarmInhibited = "alarmInhibited";
        public const string AlarmNotAccessible = "alarmNotAccessible";
        public const string AlarmUserMasked = "alarmUserMasked";
        public const string AlarmProgramMasked = "alarmProgramMasked";
        public const string AlarmVariableMasked = "alarmVariableMasked";
        public const string AlarmExpressionMasked = "alarmExpressionMasked";
        public const string AlarmMaintenance = "alarmMaintenance";

        public const string LogListName = "logListName";

        /// <summary>
        /// AlarmOff and AlarmOn sit apart from the twelve alarm keys above. They are followed by
        /// three bit keys: change to 0, change to 1, and unavailable.
        /// </summary>
        public const string AlarmOff = "alarmOff";
        public const string AlarmOn = "alarmOn";
        public const string BitChangeTo0 = "bitChangeTo0";
        public const string BitChangeTo1 = "bitChangeTo1";
        public const string BitUnavailable = "bitUnavailable";

        /// <summary>
        /// There are five user-action keys, and each literal equals its constant name with a
        /// lowercase first letter.
        /// </summary>
        public const string UserActionSendCommand = "userActionSendCommand";
        public const string UserActionAlarmAcknowledgement = "userActionAlarmAcknowledgement";
        public const string UserActionLogonLogoff = "userActionLogonLogoff";
        public const string UserActionSendProgram = "userActionSendProgram";
        public const string UserActionAlarmMaskUnmask = "userActionAlarmMaskUnmask";

        // chat
        public const string OpenMode = "openMode";
        public const string ChatName = "chatName";
        public const string ChatDescription = "chatDescription";
        public const string ChatColor = "chatColor";
        public const string StorageTimeOfMessages = "storageTimeOfMessages";
        /// <summary>
        /// The chat group runs from OpenMode to here, six keys in all.
        /// </summary>
        public const string ChatUsers = "chatUsers";
    }

    /// <summary>
    /// Curve keys live in their own class, so short literals such as "color" and "type" are reached
    /// through GeoTrendCurveParameterKeys rather than mixed into the larger set.
    /// </summary>
    public static class GeoTrendCurveParameterKeys
    {
        public const string Color = "color";
        public const string Thickness = "thickness";
        /// <summary>
        /// These two are numbered from 0, like ConfirmationLang0 and ConfirmationLang1 above.
        /// </summary>
        public const string Description0 = "description0";
        public const string Description1 = "description1";
        /// <summary>
        /// Style, Mark and Type are only keys. Their names parallel the TrendCurveStyles,
        /// TrendCurveMarks and TrendCurveTypes enums, but nothing in this class converts between
        /// them.
        /// </summary>
        public const string Style = "style";
        public const string Mark = "mark";
        public const string Type = "type";
    }
}
