/*
 * Keeps a set of log event codes consistent with a fixed parent-to-children table, so that a
 * parent code and its full group of child codes are always selected together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaTo.Resources;

namespace ElvaTo.Logging.Const
{
    public static class LogSupportedEventCodeHelper
    {
        /// <summary>
        /// Maps each parent code to the child codes it covers; Normalize walks these entries in
        /// dictionary order.
        /// </summary>
        public static Dictionary<LogSupportedEventCode, List<LogSupportedEventCode>> EventsHierarchy = new Dictionary<LogSupportedEventCode, List<LogSupportedEventCode>>
        {
            {
                LogSupportedEventCode.AlarmUnavailable, new List<LogSupportedEventCode>
                {
                    LogSupportedEventCode.AlarmExpressionMasked, LogSupportedEventCode.AlarmInhibited, LogSupportedEventCode.AlarmNotAccessible, LogSupportedEventCode.AlarmProgramMasked, LogSupportedEventCode.AlarmUserMasked, LogSupportedEventCode.AlarmVariableMasked
                }
            }
        };

        /// <summary>
        /// Returns a deduplicated set, not the input order. For example, {AlarmUnavailable} grows
        /// to include all six masked, inhibited and not-accessible codes, and a set holding all six
        /// of those children gains AlarmUnavailable. A set with only some of the children comes
        /// back unchanged apart from duplicates being removed.
        /// </summary>
        public static IEnumerable<LogSupportedEventCode> Normalize(this IEnumerable<LogSupportedEventCode> events)
        {
            var all = new HashSet<LogSupportedEventCode>(events);
            foreach(var group in EventsHierarchy)
            {
                if (all.Contains(group.Key))
                {
                    foreach(var code in group.Value)
                    {
                        all.Add(code);
                    }
                }
                else
                {
                    // The parent is added only when every one of its children is already present.
                    if (group.Value.All(v => all.Contains(v)))
                        all.Add(group.Key);
                }
            }
            return all;
        }
    }
}
