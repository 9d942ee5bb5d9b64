/*
 * Holds the deserialized value of one variable. The base class carries result, timestamp, quality,
 * read-only flag and alarm, and VariableValue adds the raw value plus a positional properties
 * array read by VariableProperty index.
 */
using System;
using Newtonsoft.Json;
using ElvaTo.Core.Const;
using ElvaTo.WebClient.Models;
using ElvaTo.WebServices.RealtimeAlarm.Models;

namespace ElvaTo.WebServices.RealTimeData.Models {
    public class VariableValueBase {
        [JsonProperty("result")]
        public Result Result { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("quality")]
        public Quality Quality { get; set; }

        [JsonProperty("isReadOnly")]
        public bool IsReadOnly { get; set; }

        [JsonProperty("qualityValue")]
        public int QualityValue { get; set; }

        [JsonProperty("alarm")]
        public Alarm Alarm { get; set; }
    }

    public class VariableValue : VariableValueBase {
        [JsonProperty("value")]
        public object Value { get; set; }

        [JsonProperty("properties")]
        public object[] Properties { get; set; }


        /// <summary>
        /// Uses the enum's numeric value as the array index. An out-of-range index or a null entry
        /// yields null; otherwise it returns the entry's ToString text. Properties must not be
        /// null, or reading Length throws.
        /// </summary>
        public string Get(VariableProperty prop) {
            var idx = (int)prop;
            if (idx < 0 || idx >= Properties.Length)
                return null;
            var val = Properties[(int)prop];
            return val != null ? val.ToString() : null;
        }

        /// <summary>
        /// Returns defaultValue when the index is out of range, the entry is null, the entry is not
        /// a T, or T is string and the entry is empty.
        /// </summary>
        public T Get<T>(VariableProperty prop, T defaultValue = default(T))
        {
            var idx = (int)prop;
            if (idx < 0 || idx >= Properties.Length)
                return defaultValue;

            var val = Properties[(int)prop];
            if (val == null) return defaultValue;

            // The check uses the runtime type, so an integer that Newtonsoft.Json stored as long
            // does not match int and yields the default.
            if (!(val is T)) {
                return defaultValue;
            }

            if (typeof(T)==typeof(string) && string.IsNullOrEmpty((string) val)) {
                return defaultValue;
            }

            return (T)val;
        }
    }
}
