/*
 * Defines the JSON request body for alarm subscriptions and a wrapper that nests it under
 * "properties". Serialized members cover the level range, event codes, property and filter lists
 * and push details, and JsonIgnore members hold client-side settings that are left out of the
 * JSON. A constructor may start empty, apply three default alarm properties, or read a string
 * dictionary of action parameters. That dictionary path sets known keys explicitly and any other
 * key matching a property name by reflection. InitEventCodes stores codes after normalizing them
 * through AlarmSupportedEventCodeHelper, so a parent code and its children are kept together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using ElvaTo.Core.Const;

namespace ElvaTo.WebServices.RealtimeAlarm.Models
{
    public class AlarmHelpParameters
    {
        [JsonProperty("properties")]
        public AlarmRequestParameters Properties { get; set; }
    }

    public class AlarmRequestParameters
    {
        [JsonProperty("elementMaxNumber")]
        public int ElementMaxNumber { get; set; }    

        [JsonProperty("minLevel")]
        public int MinLevel { get; set; }

        [JsonProperty("maxLevel")]
        public int MaxLevel { get; set; }

        /// <summary>
        /// The private setter leaves InitEventCodes as this class's way to replace the list with
        /// normalized code names.
        /// </summary>
        [JsonProperty("eventCodes")]
        public List<string> EventCodes { get; private set; }

        [JsonProperty("priorityFilter")]
        public PriorityFilter PriorityFilter { get; set; }

        [JsonProperty("properties")]
        public List<string> Properties { get; set; }

        [JsonProperty("filters")]
        public List<string> Filters { get; set; }

        [JsonProperty("logicalOperator")]
        public bool LogicalOperator { get; set; }

        /// <summary>
        /// Domain and Nature have protected setters; in this class only the dictionary constructor
        /// assigns them, both explicitly and through the reflection step.
        /// </summary>
        [JsonProperty("domain")]
        public string Domain { get; protected set; }

        [JsonProperty("nature")]
        public string Nature { get; protected set; }

        [JsonProperty("serverId")]
        public string ServerId { get; set; }

        /// <summary>
        /// Every instance starts with "push" unless a caller or the reflection step in the
        /// dictionary constructor overwrites it.
        /// </summary>
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; } = "push";

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("sound")]
        public string Sound { get; set; }

        [JsonIgnore]
        public List<string> LockedEventCodes { get; set; }

        [JsonIgnore]
        public bool NotificationsEnabled { get; set; }

        [JsonIgnore]
        public bool AllowFiltering { get; set; }

        [JsonIgnore]
        public int RefreshPeriod { get; set; }

        [JsonIgnore]
        public bool FilterIsValid { get; set; }

        [JsonIgnore]
        public string Branch { get; set; }

        [JsonIgnore]
        public bool PushEnabled { get; set; }

        /// <inheritdoc />
        public AlarmRequestParameters(IEnumerable<AlarmSupportedEventCode> events)
        {
            // Properties and Filters start as empty lists, so callers can add to them without a
            // null check.
            NotificationsEnabled = true;
            InitEventCodes(events);

            this.Properties = new List<string>();
            this.Filters = new List<string>();

            LockedEventCodes = new List<string>();
        }

        public AlarmRequestParameters InitEventCodes(IEnumerable<AlarmSupportedEventCode> events)
        {
            // Normalization runs before the codes become enum names; passing AlarmUnavailable
            // alone yields seven names, itself plus its six children.
            EventCodes = AlarmSupportedEventCodeHelper.Normalize(events)
                .Select(c => c.ToString()).ToList();
            return this;
        }

        /// <inheritdoc />
        public AlarmRequestParameters()
            : this(Enumerable.Empty<AlarmSupportedEventCode>())
        {
            // The chained constructor has already set an empty list; this replaces it with the
            // three default alarm properties.
            this.Properties = new List<string>
            {
                AlarmProperty.VariableName.ToString(),
                AlarmProperty.Description.ToString(),
                AlarmProperty.AssocLabel.ToString(),
            };
        }

        /// <summary>
        /// An empty dictionary keeps the empty event codes set by the chained constructor;
        /// otherwise the codes are rebuilt from keys whose value is "1". A null dictionary throws
        /// NullReferenceException at Count.
        /// </summary>
        public AlarmRequestParameters(IDictionary<string, string> actionParameters) : this(Enumerable.Empty<AlarmSupportedEventCode>())
        {
            if (actionParameters.Count > 0)
            {
                // Lists the properties of the runtime type once, before the loop, for the name
                // match below.
                var properties = GetType().GetRuntimeProperties().ToList();
                var events = new List<AlarmSupportedEventCode>();

                foreach (var parameter in actionParameters)
                {
                    // Enum names match ignoring case, a numeric key also parses as an enum value,
                    // and only the exact value "1" selects a code;
                    // {"alarmInhibited":"1","AlarmUserMasked":"0"} adds only AlarmInhibited.
                    if (Enum.TryParse(parameter.Key, true, out AlarmSupportedEventCode evt))
                    {
                        if (parameter.Value == "1")
                        {
                            events.Add(evt);
                        }
                    }

                    // Domain and nature keys match here only in exact lowercase, but the
                    // reflection step below also matches them ignoring case.
                    if (parameter.Key == "domain")
                    {
                        Domain = parameter.Value;
                    }

                    if (parameter.Key == "nature")
                    {
                        Nature = parameter.Value;
                    }

                    // Non-numeric level text is skipped here and again by the reflection catch,
                    // which leaves the level at 0.
                    if (parameter.Key.Equals("minLevel", StringComparison.CurrentCultureIgnoreCase)
                        && int.TryParse(parameter.Value, out var min))
                    {
                        MinLevel = min;
                    }
                    if (parameter.Key.Equals("maxLevel", StringComparison.CurrentCultureIgnoreCase)
                        && int.TryParse(parameter.Value, out var max))
                    {
                        MaxLevel = max;
                    }

                    // Any key matching a property name, ignoring case, is also set by reflection,
                    // so "minLevel" is assigned twice and a value that cannot be converted is
                    // skipped.
                    var prop = properties.FirstOrDefault(q => string.Equals(q.Name, parameter.Key, StringComparison.CurrentCultureIgnoreCase));
                    if (prop != null)
                    {
                        try
                        {
                            // Only types convertible from a string, such as int, bool and string,
                            // succeed: "refreshPeriod":"30" sets RefreshPeriod to 30,
                            // "pushEnabled":"1" throws FormatException and is skipped, and a
                            // list-typed key such as "filters" throws InvalidCastException.
                            var val = Convert.ChangeType(parameter.Value, prop.PropertyType);
                            prop.SetValue(this, val);
                        }
                        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                        {
                        }
                    }
                }

                // Runs after the loop, so the collected codes replace anything reflection or the
                // chained constructor left in EventCodes.
                this.InitEventCodes(events);
            }

            // Assigned last, so a "properties" key in the dictionary never survives and the three
            // defaults always apply.
            this.Properties = new List<string>
            {
                AlarmProperty.VariableName.ToString(),
                AlarmProperty.Description.ToString(),
                AlarmProperty.AssocLabel.ToString()
            };
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // A null EventCodes or Filters list prints as an empty string rather than throwing.
            return $"Min={MinLevel}; Max={MaxLevel}; EventCodes={string.Join(",", EventCodes ?? Enumerable.Empty<string>())}; Filters={string.Join(",", Filters ?? Enumerable.Empty<string>())}; PushEnabled={PushEnabled}; Token={Token}; DeviceId={DeviceId}";
        }
    }
}
