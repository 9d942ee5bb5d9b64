using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OxyPlot.Axes;
using OxyPlot.Series;
using Net.Shared.Helpers;

namespace ElvaTo.Helpers
{
    /// <summary>
    /// Helpers for dictionaries, sequences and chart data.
    /// </summary>
    public static class CollectionHelper
    {
        public static TKey GetKeyOrDefault<TKey, TValue>(IDictionary<TKey, TValue> items, TValue value, TKey defaultKey) => items.GetKeyOrDefault(value, defaultKey);

        public static TValue GetValueOrDefault<TKey, TValue>(IDictionary<TKey, TValue> items, TKey key, TValue defaultValue) => items.GetValueOrDefault(key, defaultValue);

        /// <summary>
        /// Both null, or the same items in the same order.
        /// </summary>
        public static bool CollectionsEqual<T>(IEnumerable<T> a, IEnumerable<T> b) => a == null ? b == null : b != null && a.SequenceEqual(b);

        /// <summary>
        /// Both null, or the same keys with equal values.
        /// </summary>
        public static bool DicsEqual<TKey, TValue>(IDictionary<TKey, TValue> a, IDictionary<TKey, TValue> b) =>
            a == null ? b == null : b != null && a.Count == b.Count && a.All(x => b.TryGetValue(x.Key, out var v) && Equals(x.Value, v));

        /// <summary>
        /// Each run of three neighbours: (0,1,2), (1,2,3) ...
        /// </summary>
        public static IEnumerable<(T, T, T)> Pack<T>(IList<T> items)
        {
            for (var i = 0; i + 2 < items.Count; i++)
                yield return (items[i], items[i + 1], items[i + 2]);
        }

        /// <summary>
        /// The position of a value on an axis: a category's index, a time's axis value, or the
        /// number itself.
        /// </summary>
        public static double AsDouble(Axis axis, object value)
        {
            switch (value)
            {
                case DateTime time:
                    return DateTimeAxis.ToDouble(time);
                case string text when axis is CategoryAxis categories:
                    var index = categories.Labels.IndexOf(text);
                    if (index < 0)
                    {
                        categories.Labels.Add(text);
                        index = categories.Labels.Count - 1;
                    }
                    return index;
                case null:
                    return 0;
                default:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Sets the value of the slice with the label, adding the slice when there is none.
        /// </summary>
        public static void SetSliceValue(PieSeries series, string label, object value)
        {
            var number = value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            var index = series.Slices.ToList().FindIndex(x => x.Label == label);
            if (index < 0)
                series.Slices.Add(new PieSlice(label, number));
            else
                series.Slices[index] = new PieSlice(label, number) { Fill = series.Slices[index].Fill };
        }
    }
}
