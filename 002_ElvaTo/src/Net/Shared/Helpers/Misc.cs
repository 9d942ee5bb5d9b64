using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Net.Shared.Helpers
{
    public static class Misc
    {
        /// <summary>
        /// string.Format that falls back to the format text itself when the arguments do not fit it.
        /// </summary>
        public static string TryFormat(this string format, params object[] args)
        {
            if (format == null)
                return null;
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        /// <summary>
        /// The trimmed text, or null when it is null or blank.
        /// </summary>
        public static string TrimOrNull(this string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key, TValue defaultValue = default(TValue)) =>
            items != null && key != null && items.TryGetValue(key, out var value) ? value : defaultValue;

        /// <summary>
        /// The value of key, added as a new instance first when missing.
        /// </summary>
        public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key) where TValue : new()
        {
            if (!items.TryGetValue(key, out var value))
                items[key] = value = new TValue();
            return value;
        }

        /// <summary>
        /// Resources.GetNumResource for this count.
        /// </summary>
        public static string GetNumResource(this int count, string zero, string one, string few = null, string many = null) =>
            Resources.GetNumResource(count, zero, one, few, many);

        /// <summary>
        /// The key of the first entry holding the value.
        /// </summary>
        public static TKey GetKeyOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> items, TValue value, TKey defaultKey = default(TKey))
        {
            foreach (var item in items)
                if (Equals(item.Value, value))
                    return item.Key;
            return defaultKey;
        }

        public static void AddRange<T>(this ICollection<T> items, IEnumerable<T> added)
        {
            foreach (var item in added)
                items.Add(item);
        }

        /// <summary>
        /// Equal values, or values that read the same (such as an enum and its name).
        /// </summary>
        public static bool IsEqual(this object value, object other) =>
            Equals(value, other) || (value != null && other != null && value.ToString() == other.ToString());

        /// <summary>
        /// Shows the exception to the user.
        /// </summary>
        public static void Error(this Exception exception, string message = null) => Messager.Error(exception, message);

        public static void LogWarn(this string tag, Exception exception) => Messager.LogWarn(tag, exception);

        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> items, int count)
        {
            var list = items.ToList();
            return list.Skip(Math.Max(0, list.Count - count));
        }

        /// <summary>
        /// Removes the entries whose value matches.
        /// </summary>
        public static void RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> items, Func<TValue, bool> match)
        {
            foreach (var key in items.Where(x => match(x.Value)).Select(x => x.Key).ToList())
                items.Remove(key);
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// Logs an exception as an error.
        /// </summary>
        public static void Log(this Exception exception) => Messager.LogError("[ERROR]", exception);

        /// <summary>
        /// The items of the given type, none when the list is null.
        /// </summary>
        public static IEnumerable<T> OfTypeOrNull<T>(this IEnumerable items) => items?.OfType<T>() ?? Enumerable.Empty<T>();

        /// <summary>
        /// Reports the progress on the UI thread.
        /// </summary>
        public static void PostReport<T>(this IProgress<T> progress, T value)
        {
            if (progress != null)
                Device.BeginInvokeOnMainThread(() => progress.Report(value));
        }
    }
}
