/*
 * One trend point, holding a value, timestamp, quality and string properties, plus two nested
 * comparers. TrendValueComparer treats points as equal when their timestamps match and their
 * variable names match ignoring case. TimeComparer orders points by timestamp. Create builds
 * points from a BotParameter or a PollingVariableValue, and Copy clones one with an optional new
 * timestamp.
 */
using Newtonsoft.Json;
using ElvaTo.Core.Const;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.WebServices.RealTimeData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using static ElvaTo.Core.Const.Quality;

namespace ElvaTo.WebServices.HistoricalData.Models.Trend
{
	public class TrendValue
	{
		public class TrendValueComparer : Net.Shared.Property.Singleton<TrendValueComparer>, IEqualityComparer<TrendValue>
		{
			public bool Equals(TrendValue x, TrendValue y)
			{
                // A null name compares as an empty one, so a null name and an empty name at the
                // same timestamp are equal.
                return x.Timestamp.Equals(y.Timestamp) && string.Equals(x.VariableName ?? string.Empty, y.VariableName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
			}
			public int GetHashCode(TrendValue obj)
			{
                unchecked
                {
                    // Combines the timestamp and the lowercased name by multiply-and-add;
                    // unchecked lets overflow wrap, and lowercasing keeps names that differ only
                    // in case on one hash.
                    int hash = (int)-1063984967;
                    hash = hash * -1521134295 + obj.Timestamp.GetHashCode();
                    hash = hash * -1521134295 + (obj.VariableName ?? string.Empty).ToLowerInvariant().GetHashCode();
                    return hash;
                }
			}
		}

		public class TimeComparer : Net.Shared.Property.Singleton<TimeComparer>, IComparer<TrendValue>
		{
            public int Compare(TrendValue x, TrendValue y)
			{
                return x.Timestamp.CompareTo(y.Timestamp);
			}
		}

		[JsonProperty("value")]
		public object Value { get; set; }

		[JsonProperty("timestamp")]
		public DateTime Timestamp { get; set; }

		[JsonProperty("quality")]
		public Quality Quality { get; set; }

		[JsonProperty("properties")]
		public List<string> Properties { get; set; }

		[JsonIgnore]
		public string VariableName { get; set; }

		[JsonIgnore]
		public string Label { get => Properties != null && Properties.Count > 1 && !string.IsNullOrEmpty(Properties[1]) ? Properties[1] : VariableName; }

		[JsonIgnore]
		public bool RemovePoints { get; set; }

		/// <summary>
		/// Uses the third property whenever it exists and is not null, even if it is empty;
		/// otherwise the text of Value, or an empty string for a null Value.
		/// </summary>
		public string ValueAsString => Properties?.ElementAtOrDefault(2) ?? (Value ?? string.Empty).ToString();

        public static TrendValue Create(BotParameter x)
		{
            if (x == null)
                return null;
			// The key serves as the variable name and, when it parses as a date, as the timestamp;
			// otherwise the current local time is used.
			return new TrendValue()
			{
				Value = x.Value,
                Timestamp = DateTime.TryParse(x.Key, out var dateTime) ? dateTime : DateTime.Now,
				Quality = Quality.Good,
				Properties = new List<string>(),
				VariableName = x.Key,
				RemovePoints = false
			};
		}
        public static TrendValue Create(PollingVariableValue x)
		{
            if (x == null)
                return null;
			// The name is taken from the first property, or null when there are none; the list is
			// copied, and RemovePoints is true here.
			return new TrendValue()
			{
				Value = x.Value,
				Timestamp = x.Timestamp,
				Quality = x.Quality,
				Properties = x.Properties?.ToList() ?? new List<string>(),
				VariableName = x.Properties?.ElementAtOrDefault(0),
				RemovePoints = true
			};
		}

		public TrendValue Copy(DateTime? newTimestamp = null)
		{
			// Properties gets a new list, but Value keeps the same object reference.
			return new TrendValue()
			{
				Value = Value,
                Timestamp = newTimestamp ?? Timestamp,
				Quality = Quality,
				Properties = Properties?.ToList(),
				VariableName = VariableName,
				RemovePoints = RemovePoints
			};
		}
	}
}
