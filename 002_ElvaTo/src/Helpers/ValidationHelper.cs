/*
 * Converts strings to typed values, with a dictionary lookup shortcut. Every path leads into
 * Convert(string, Type, ...). That method unwraps Nullable targets, passes the input through
 * TrimOrNull, and then tries fixed parsers, a public static Parse(string) method, and finally
 * Enum.Parse. When suppressExceptions is set, any failure returns the supplied default instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;
using Net.Shared.Helpers;

namespace ElvaTo.Helpers
{
    public static class ValidationHelper
    {
        /// <summary>
        /// A missing key returns defaultValue. A present key is converted with exceptions
        /// suppressed, so a malformed value also returns defaultValue.
        /// </summary>
        public static T GetValue<T>(this IDictionary<string, string> dic, string key, T defaultValue = default(T))
        {
            if (!dic.TryGetValue(key, out var s))
                return defaultValue;
            return Convert(s, true, defaultValue);
        }

        public static TData Convert<TData>(string value)
        {
            return (TData)Convert(value, typeof(TData), false, null);
        }

        public static TData Convert<TData>(string value, bool suppressExceptions, TData defaultValue)
        {
            return (TData)Convert(value, typeof(TData), suppressExceptions, defaultValue);
        }

        public static object Convert(string value, Type type, bool suppressExceptions = false, object defaultValue = null)
        {
            // Nullable targets parse as their underlying type, e.g. int? uses int.Parse.
            type = Nullable.GetUnderlyingType(type) ?? type;
            value = value.TrimOrNull();

            // String targets return the TrimOrNull result directly and ignore defaultValue.
            if (type == typeof(string))
                return value;
            // Empty input returns defaultValue before any parser runs.
            if (String.IsNullOrEmpty(value))
                return defaultValue;
            if (type == null)
            {
                if (suppressExceptions)
                    return defaultValue;
                throw new Exception($"Conversion target type is undefined: '{value}'");
            }

            try
            {
                if (type == typeof(Color))
                    return Color.FromHex(value);
                // Numbers use the invariant culture with NumberStyles.Number, so "1,234.5" parses
                // to 1234.5 as a double whatever the device locale.
                if (type == typeof(int))
                    return int.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
                if (type == typeof(double))
                    return double.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
                if (type == typeof(decimal))
                    return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);

                // Other types use a public static Parse(string) found by reflection, such as
                // Guid.Parse.
                var parser = type.GetRuntimeMethod("Parse", new[] { typeof(string) });
                if (parser != null)
                    return parser.Invoke(null, new object[] { value });

                // Enum.Parse failures are swallowed. The NotSupportedException thrown next is
                // caught by the outer handler, so callers only ever see defaultValue or the
                // generic format exception.
                try
                {
                    return Enum.Parse(type, value);
                }
                catch
                {
                    //nothing here
                }

                throw new NotSupportedException($"Conversion of type {type} is not supported");
            }
            catch
            {
                if (suppressExceptions)
                    return defaultValue;
                throw new Exception($"Invalid input value format: '{value}'");
            }
        }
    }
}
