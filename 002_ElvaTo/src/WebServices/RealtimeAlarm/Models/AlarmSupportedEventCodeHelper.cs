/*
 * Keeps a set of alarm event codes consistent with a parent-to-children map. Normalize removes
 * duplicates, adds every child of a parent that is present, and adds a parent when all of its
 * children are present. EventsHierarchy is a public static mutable dictionary holding one entry,
 * AlarmUnavailable over six child codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElvaTo.WebServices.RealtimeAlarm.Models
{
    public static class AlarmSupportedEventCodeHelper
    {
        public static Dictionary<AlarmSupportedEventCode, List<AlarmSupportedEventCode>> EventsHierarchy = 
            new Dictionary<AlarmSupportedEventCode, List<AlarmSupportedEventCode>>
        {
            {
                AlarmSupportedEventCode.AlarmUnavailable,
                new List<AlarmSupportedEventCode>
                {
                    AlarmSupportedEventCode.AlarmExpressionMasked,
                    AlarmSupportedEventCode.AlarmInhibited,
                    AlarmSupportedEventCode.AlarmNotAccessible,
                    AlarmSupportedEventCode.AlarmProgramMasked,
                    AlarmSupportedEventCode.AlarmUserMasked,
                    AlarmSupportedEventCode.AlarmVariableMasked
                }
            }
        };

        public static IEnumerable<AlarmSupportedEventCode> Normalize(
            this IEnumerable<AlarmSupportedEventCode> events)
        {
            // A null events argument throws ArgumentNullException here; the set is also the return
            // value, so output order follows the set, not the input.
            var all = new HashSet<AlarmSupportedEventCode>(events);
            foreach (var hierarchy in EventsHierarchy)
            {
                if (all.Contains(hierarchy.Key))
                {
                    foreach (var child in hierarchy.Value)
                    {
                        all.Add(child);
                    }
                }
                else
                {
                    // With all six children but no AlarmUnavailable, AlarmUnavailable is added,
                    // and with five of six nothing is added; each map entry is checked once, in
                    // dictionary order.
                    if (hierarchy.Value.All(v => all.Contains(v)))
                    {
                        all.Add(hierarchy.Key);
                    }
                }
            }
            
            return all;
        }
    }
}
