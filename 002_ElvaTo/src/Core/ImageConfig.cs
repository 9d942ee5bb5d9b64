/*
 * Maps app items to embedded image resources. Variable types, alarm event codes and log event
 * codes each map to a resource name, and fixed icons are exposed either as names or as ImageSource
 * objects. Theme-sensitive entries read AppConfiguration.Config.IsLightTheme on every access and
 * pick the _dark variant when it is false, so a theme switch takes effect on the next read with
 * nothing to clear. The names are embedded resource paths, so they must match the resources built
 * into the assembly.
 */
using ElvaTo.WebServices.RealtimeAlarm.Models;
using ElvaTo.Core.Const;
using ElvaTo.Helpers;
using ElvaTo.Logging.Const;
using Xamarin.Forms;

namespace ElvaTo.Core
{
    /// <summary>
    /// All members are static and keep no state; every value is computed at read time from
    /// constants and the current theme setting.
    /// </summary>
    public static class ImageConfig
    {
        #region Properties

        /// <summary>
        /// Fallback for VariableImage when the type is none of the four handled ones; it has no
        /// dark variant.
        /// </summary>
        public static string DefaultImage => "ElvaTo.Resources.icon.png";

        /// <summary>
        /// Like the other variable icons, this is evaluated on each read, so the result follows the
        /// theme active at that moment.
        /// </summary>
        public static string BitImage
        {
            get
            {
                return AppConfiguration.Config.IsLightTheme ? "ElvaTo.Resources.Variable_Bit.png" : "ElvaTo.Resources.Variable_Bit_dark.png";
            }
        }

        public static string RegisterImage
        {
            get
            {
                return AppConfiguration.Config.IsLightTheme ? "ElvaTo.Resources.Variable_Register.png" : "ElvaTo.Resources.Variable_Register_dark.png";
            }
        }

        public static string TextImage
        {
            get
            {
                return AppConfiguration.Config.IsLightTheme ? "ElvaTo.Resources.Variable_Text.png" : "ElvaTo.Resources.Variable_Text_dark.png";
            }
        }

        public static string AlarmImage
        {
            get
            {
                return AppConfiguration.Config.IsLightTheme ? "ElvaTo.Resources.Variable_Alarm.png" : "ElvaTo.Resources.Variable_Alarm_dark.png";
            }
        }

        /// <summary>
        /// Unlike the variable-type icons, the branch, read-alarm and plus/minus icons have a
        /// single variant used in both themes.
        /// </summary>
        public static string BranchImage => "ElvaTo.Resources.Variable_Branch.png";

        public static string AlarmRead => "ElvaTo.Resources.ReadAlarm.png";

        /// <summary>
        /// Always returns the unbookmarked image; BookmarkedImage is not chosen here.
        /// </summary>
        public static ImageSource GetBookMarkImage => UnBookmarkedImage;

        /// <summary>
        /// Each read of an ImageSource property calls ImageHelper.FromEmbeddedResource again
        /// instead of reusing an earlier result.
        /// </summary>
        public static ImageSource BookmarkedImage => ImageHelper.FromEmbeddedResource("ElvaTo.Resources.FavoriteFilled.png");

        public static ImageSource UnBookmarkedImage => ImageHelper.FromEmbeddedResource("ElvaTo.Resources.FavoriteEmpty.png");

        public static ImageSource NavigationMenuWatchList => ImageHelper.FromEmbeddedResource("ElvaTo.Resources.WatchlistNavigation.png");

        public static string NavigationMenuMinus => "ElvaTo.Resources.minus.png";

        public static string NavigationMenuPlus => "ElvaTo.Resources.plus.png";

        /// <summary>
        /// The three server status icons are green, yellow and red circles for the OK, invalid and
        /// broken states.
        /// </summary>
        public static ImageSource NavigationMenuServerOk => ImageHelper.FromEmbeddedResource("ElvaTo.Resources.greencircleicon.png");

        public static ImageSource NavigationMenuServerInvalid => ImageHelper.FromEmbeddedResource("ElvaTo.Resources.roundyellowicon.png");

        public static ImageSource NavigationMenuServerBroken => ImageHelper.FromEmbeddedResource("ElvaTo.Resources.redcircleicon.png");

        public static ImageSource ErrorImage => ImageHelper.FromEmbeddedResource("ElvaTo.Resources.warning.png");

        public static ImageSource GarlatiaMenu => ImageHelper.FromEmbeddedResource("ElvaTo.Resources.MenuGarlatia.png");

        public static ImageSource MessagesMenu => ImageHelper.FromEmbeddedResource("ElvaTo.Resources.MenuMessages.png");

        #endregion


        #region Methods

        /// <summary>
        /// Returns a resource name rather than an ImageSource. The four handled types resolve
        /// through the theme-aware properties above, and anything else yields DefaultImage.
        /// </summary>
        public static string VariableImage(VariableTypes variableType)
        {
            switch (variableType)
            {
                case VariableTypes.Text:
                    return TextImage;

                case VariableTypes.Register:
                    return RegisterImage;

                case VariableTypes.Bit:
                    return BitImage;

                case VariableTypes.Alarm:
                    return AlarmImage;

                default:
                    return DefaultImage;
            }
        }

        /// <summary>
        /// Turns a realtime alarm state into a resource name. Only the default branch depends on
        /// the theme; every named state uses one image for both themes.
        /// </summary>
        public static string AlarmEventImage(AlarmSupportedEventCode eventCode)
        {
            switch (eventCode)
            {
                // AlarmOff, AlarmOffAck and AlarmTakenIntoAccount share AlarmOff.png, so an
                // acknowledged off alarm looks like a plain off one, while AlarmOffNotAck has its
                // own image.
                case AlarmSupportedEventCode.AlarmOff:
                    return "ElvaTo.Resources.AlarmOff.png";

                // Plain AlarmOn reuses the not-acknowledged image, so it looks identical to
                // AlarmOnNotAck.
                case AlarmSupportedEventCode.AlarmOn:
                    return "ElvaTo.Resources.AlarmOnNotAck.png";

                case AlarmSupportedEventCode.AlarmOffAck:
                    return "ElvaTo.Resources.AlarmOff.png";

                case AlarmSupportedEventCode.AlarmOnAck:
                    return "ElvaTo.Resources.AlarmOnAck.png";

                case AlarmSupportedEventCode.AlarmOffNotAck:
                    return "ElvaTo.Resources.AlarmOffNotAck.png";

                case AlarmSupportedEventCode.AlarmOnNotAck:
                    return "ElvaTo.Resources.AlarmOnNotAck.png";

                case AlarmSupportedEventCode.AlarmTakenIntoAccount:
                    return "ElvaTo.Resources.AlarmOff.png";

                case AlarmSupportedEventCode.AlarmExpressionMasked:
                    return "ElvaTo.Resources.AlarmExpressionMasked.png";

                // The user-masked code maps to a resource named for the operator, not the user.
                case AlarmSupportedEventCode.AlarmUserMasked:
                    return "ElvaTo.Resources.AlarmOperatorMasked.png";

                case AlarmSupportedEventCode.AlarmVariableMasked:
                    return "ElvaTo.Resources.AlarmVariableMasked.png";

                case AlarmSupportedEventCode.AlarmProgramMasked:
                    return "ElvaTo.Resources.AlarmProgramMasked.png";

                case AlarmSupportedEventCode.AlarmInhibited:
                    return "ElvaTo.Resources.AlarmInhibited.png";

                case AlarmSupportedEventCode.AlarmNotAccessible:
                    return "ElvaTo.Resources.AlarmNotAccessible.png";

                case AlarmSupportedEventCode.AlarmUnavailable:
                    return "ElvaTo.Resources.AlarmUnavailable.png";

                default:
                    // Codes without their own icon fall back to the generic alarm-details image,
                    // in light or dark form.
                    return AppConfiguration.Config.IsLightTheme ? "ElvaTo.Resources.ActionVariableDetailsAlarm.png" : "ElvaTo.Resources.ActionVariableDetailsAlarm_dark.png";
            }
        }

        /// <summary>
        /// Adds user-action and bit-change icons to the alarm images. The send-command,
        /// send-program, logon/logoff and both bit-change icons have dark variants, while
        /// mask/unmask, acknowledgement and bit-unavailable do not.
        /// </summary>
        public static string LogEventImage(LogSupportedEventCode eventCode)
        {
            switch (eventCode)
            {
                // The first six cases repeat the AlarmEventImage mapping, so the same state looks
                // the same whichever method resolves it.
                case LogSupportedEventCode.AlarmOff:
                    return "ElvaTo.Resources.AlarmOff.png";

                case LogSupportedEventCode.AlarmOn:
                    return "ElvaTo.Resources.AlarmOnNotAck.png";

                case LogSupportedEventCode.AlarmOffAck:
                    return "ElvaTo.Resources.AlarmOff.png";

                case LogSupportedEventCode.AlarmOnAck:
                    return "ElvaTo.Resources.AlarmOnAck.png";

                case LogSupportedEventCode.AlarmOffNotAck:
                    return "ElvaTo.Resources.AlarmOffNotAck.png";

                case LogSupportedEventCode.AlarmOnNotAck:
                    return "ElvaTo.Resources.AlarmOnNotAck.png";

                case LogSupportedEventCode.UserActionSendCommand:
                    return AppConfiguration.Config.IsLightTheme
                        ? "ElvaTo.Resources.UserActionSendCommand.png"
                        : "ElvaTo.Resources.UserActionSendCommand_dark.png";

                case LogSupportedEventCode.AlarmExpressionMasked:
                    return "ElvaTo.Resources.AlarmExpressionMasked.png";

                case LogSupportedEventCode.AlarmUserMasked:
                    return "ElvaTo.Resources.AlarmOperatorMasked.png";

                case LogSupportedEventCode.AlarmVariableMasked:
                    return "ElvaTo.Resources.AlarmVariableMasked.png";

                case LogSupportedEventCode.AlarmProgramMasked:
                    return "ElvaTo.Resources.AlarmProgramMasked.png";

                case LogSupportedEventCode.AlarmInhibited:
                    return "ElvaTo.Resources.AlarmInhibited.png";

                case LogSupportedEventCode.AlarmNotAccessible:
                    return "ElvaTo.Resources.AlarmNotAccessible.png";

                case LogSupportedEventCode.AlarmUnavailable:
                    return "ElvaTo.Resources.AlarmUnavailable.png";

                case LogSupportedEventCode.UserActionSendProgram:
                    return AppConfiguration.Config.IsLightTheme
                        ? "ElvaTo.Resources.UserActionSendProgram.png"
                        : "ElvaTo.Resources.UserActionSendProgram_dark.png";

                case LogSupportedEventCode.UserActionLogonLogoff:
                    return AppConfiguration.Config.IsLightTheme
                        ? "ElvaTo.Resources.UserActionLogonLogoff.png"
                        : "ElvaTo.Resources.UserActionLogonLogoff_dark.png";

                case LogSupportedEventCode.UserActionAlarmMaskUnmask:
                    return "ElvaTo.Resources.UserActionAlarmMaskUnmask.png";

                case LogSupportedEventCode.UserActionAlarmAcknowledgement:
                    return "ElvaTo.Resources.UserActionAlarmAcknowledgement.png";

                case LogSupportedEventCode.BitUnavailable:
                    return "ElvaTo.Resources.BitUnavailable.png";

                // BitChangeTo1 and BitChangeTo0 have separate icons, so swapping these cases would
                // show the opposite transition.
                case LogSupportedEventCode.BitChangeTo1:
                    return AppConfiguration.Config.IsLightTheme
                        ? "ElvaTo.Resources.BitChangeTo1.png"
                        : "ElvaTo.Resources.BitChangeTo1_dark.png";

                case LogSupportedEventCode.BitChangeTo0:
                    return AppConfiguration.Config.IsLightTheme
                        ? "ElvaTo.Resources.BitChangeTo0.png"
                        : "ElvaTo.Resources.BitChangeTo0_dark.png";

                default:
                    // Unknown log codes get the generic show-log icon instead of failing, so new
                    // enum values still render.
                    return AppConfiguration.Config.IsLightTheme ? "ElvaTo.Resources.ActionShowLog.png" : "ElvaTo.Resources.ActionShowLog_dark.png";
            }
        }

        #endregion
    }
}
