/*
 * An alarm record kept in a SQLite table and exchanged as JSON. The properties array is not a
 * SQLite column, so it is stored through the pipe-joined PropertiesString column. Display members
 * read names, branch and extra lines from fixed positions in that array. Equality and hashing
 * combine timestamp, event value, event code, variable name and source id, with the two strings
 * compared ignoring case.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using ElvaTo.Core;
using ElvaTo.Helpers;
using Xamarin.Essentials;

namespace ElvaTo.WebServices.RealtimeAlarm.Models
{
    public class Alarm
    {
        [PrimaryKey]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        [JsonIgnore]
        public string Alias { get; set; }

        [JsonIgnore]
        public DateTime LocalTime => Timestamp.ToLocalTime();

        public DateTime Timestamp { get; set; }

        public long EventValue { get; set; }

        public AlarmSupportedEventCode eventCode { get; set; }

        public bool RemovedFromList { get; set; }

        [Ignore]
        public string[] properties { get; set; } // This usually does not contain extra properties, but list of variables which are part of alarm.

        [Ignore]
        public string DisplayName
        {
            get
            {
                // Prefers the second entry and falls back to the first, so ["T1", ""] gives "T1",
                // while a null or empty array gives "?".
                if (properties?.Length > 1 && !string.IsNullOrEmpty(properties[1])) return properties[1];
                return properties?.Length > 0 && !string.IsNullOrEmpty(properties[0]) ? properties[0] : "?";
            }
        }

       


        [Ignore]
        public string EventCodeString
        {
            get
            {
                // Looks up the enum's description through the converter, and yields null if the
                // converter returns null.
                return EnumDescriptionConverter.Instance.Convert(eventCode, typeof(string), "Description", System.Globalization.CultureInfo.CurrentCulture)?.ToString();
            }
        }

        [Ignore, JsonIgnore]
        public string VariableName => properties?.FirstOrDefault();

        [Ignore, JsonIgnore]
        public string Branch => Misc.GetBranch(VariableName);

        public string PropertiesString
        {
            get => string.Join("|", properties??new string[0]);
            // A null value becomes an empty array, and "a|b" becomes ["a","b"]; an empty string
            // becomes a single empty entry, because Split returns one element.
            set => properties = value?.Split(new[] { '|' })??new string[0];
        }

        // Is the alarm unread - from a previous digest
        public bool Unread { get; set; }


        public string SourceId { get; set; } // This is ID of group. Identify same alarms in different groups when list is merged.


        [JsonIgnore, Ignore]
        public string UniqueID => string.Join(";", Timestamp, EventValue, eventCode);


        [JsonIgnore, Ignore]
        public string DisplayText
        {
            get
            {
                return "ALARM!";
            }
        }


        [JsonIgnore, Ignore]
        public string GeneralProperties   // Store general properties. (other than source, and trigger variable and code). Usually variables that triggered the event.
        {
            get
            {
                // Needs at least four entries, skips the first three and drops empty ones, so
                // ["v","n","x","a","","b"] gives "a" and "b" on separate lines.
                if (properties != null && properties.Length >= 4)
                    return string.Join("\r\n", properties.Skip(3).Where(x => !string.IsNullOrEmpty(x)) ?? new string[0]);
                else
                    return string.Empty;
            }
        }



        public void Delete()
        {
            return;

        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a plain Alarm.
            return obj.GetType() == GetType() && Equals((Alarm)obj);
        }

        protected bool Equals(Alarm other)
        {

            return Timestamp.Equals(other.Timestamp) && EventValue == other.EventValue && eventCode == other.eventCode && string.Equals(VariableName, other.VariableName, StringComparison.CurrentCultureIgnoreCase) && string.Equals(SourceId, other.SourceId, StringComparison.CurrentCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Timestamp.GetHashCode();
                hashCode = (hashCode * 397) ^ EventValue.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)eventCode;
                // Strings are lowercased before hashing, and a null string contributes 1; the
                // unchecked block lets the multiply by 397 wrap on overflow.
                hashCode = (hashCode * 397) ^ (VariableName?.ToLower().GetHashCode() ?? 1);
                hashCode = (hashCode * 397) ^ (SourceId != null ? SourceId.ToLower().GetHashCode():1);
                return hashCode;
            }
        }

    }
}
