/*
 * Models for the log list configuration reply and for log poll results, mapped with the JSON names
 * shown. Each event category nests as a LogEventCodes holding a LogEventCode holding the list of
 * supported codes, matching the nesting of the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ElvaTo.Logging.Const;

namespace ElvaTo.WebServices.HistoricalData.Models.Log
{
    public class LogListConfiguration
    {
        [JsonProperty("name")]
        public string Name;

        [JsonProperty("minlevel")]
        public double Minlevel;

        [JsonProperty("maxlevel")]
        public double Maxlevel;

        [JsonProperty("maxelement")]
        public double Maxelement;

        [JsonProperty("allowfiltering")]
        public bool Allowfiltering;

        [JsonProperty("alarmEvents")]
        public LogEventCodes AlarmEvents;

        [JsonProperty("bitChanges")]
        public LogEventCodes BitChanges;

        [JsonProperty("userActions")]
        public LogEventCodes UserActions;

        /// <summary>
        /// Not serialized, so it stays null until something assigns it.
        /// </summary>
        [JsonIgnore]
        public List<LogSupportedEventCode> AllEventCodes { get; set; }

        /// <summary>
        /// Pre-creating the three groups, each with its own LogEventCode, keeps them non-null when
        /// the reply omits those keys; the innermost eventCode lists can still be null.
        /// </summary>
        public LogListConfiguration()
        {
            AlarmEvents = new LogEventCodes();
            BitChanges = new LogEventCodes();
            UserActions = new LogEventCodes();
        }
    }

    public class LogEventCodes
    {
        [JsonProperty("eventCodes")]
        public LogEventCode EventCodes = new LogEventCode();
    }

    public class LogEventCode
    {
        [JsonProperty("eventCode")]
        public List<LogSupportedEventCode> EventCodes;
    }

    public class LogPollSubscriptionResult
    {
        [JsonProperty("values")]
        public LogValue[] Values { get; set; }

        [JsonProperty("maxNumberExceeded")]
        public bool MaxNumberExceeded { get; set; }
    }

    }
