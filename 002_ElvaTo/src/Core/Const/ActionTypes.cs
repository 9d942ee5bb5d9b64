/*
 * Action kinds numbered 0 to 10, each with a resource key for its display name.
 */
using ElvaTo.Helpers;

namespace ElvaTo.Core.Const
{
    public enum ActionTypes
    {
        /// <summary>
        /// Negative, so it sits outside the 0 to 10 range of the named actions; it has no
        /// Description attribute, so it has no display name key.
        /// </summary>
        Unknown = -1,

        [Description(ResourceKey = "ActionName_ShowVariableDetails")]
        ShowVariableDetails = 0,

        [Description(ResourceKey = "ActionName_ShowVariables")]
        ShowVariables = 1,

        [Description(ResourceKey = "ActionName_SetVariableValue")]
        SetVariableValue = 2,

        [Description(ResourceKey = "ActionName_ShowMimic")]
        ShowMimic = 3,

        [Description(ResourceKey = "ActionName_ShowSymbol")]
        ShowSymbol = 4,

        [Description(ResourceKey = "ActionName_ShowTrend")]
        ShowTrend = 5,

        [Description(ResourceKey = "ActionName_ShowLog")]
        ShowLog = 6,

        [Description(ResourceKey = "ActionName_ShowAlarms")]
        ShowAlarm = 7,

        [Description(ResourceKey = "ActionName_ExecuteScada")]
        ExecuteScada = 8,

        [Description(ResourceKey = "ActionName_OpenUrl")]
        OpenUrl = 9,

        [Description(ResourceKey = "ActionName_OpenChat")]
        OpenChat = 10,
    }
}
