/*
 * Json.NET mappings for one alarm list's settings, its push switch and its supported event codes.
 * The numeric limits deserialize as doubles, and the event codes sit one level deeper than the
 * other settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElvaTo.WebServices.RealtimeAlarm.Models
{
    public class AlarmListConfiguration
    {
        [JsonProperty("refreshPeriod")]
        public double RefreshPeriod;
        [JsonProperty("minLevel")]
        public double MinLevel;
        [JsonProperty("maxLevel")]
        public double MaxLevel;
        [JsonProperty("maxElement")]
        public double MaxElement;
        [JsonProperty("prioritySystem")]
        public string PrioritySystem;
        [JsonProperty("enable")]
        public bool Enable;
        [JsonProperty("allowFiltering")]
        public bool AllowFiltering;
        [JsonProperty("pushConfiguration")]
        public PushConfiguration PushConfiguration;
        /// <summary>
        /// The key nests, so JSON shaped {"eventCodes":{"eventCode":[...]}} fills
        /// AlarmEvents.EventCodes.
        /// </summary>
        [JsonProperty("eventCodes")]
        public AlarmEventCode AlarmEvents;
    }

    public class AlarmEventCode
    {
        [JsonProperty("eventCode")]
        public List<AlarmSupportedEventCode> EventCodes;
    }

    public class PushConfiguration
    {
        [JsonProperty("enabled")]
        public bool Enabled;
        /// <summary>
        /// Excluded from JSON in both directions; it only mirrors Enabled.
        /// </summary>
        [JsonIgnore]
        public bool UsePush => Enabled;
    }
}
