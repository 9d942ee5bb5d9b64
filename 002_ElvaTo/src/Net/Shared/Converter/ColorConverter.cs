/*
 * Turns a Color into its hex text and text back into a Color for bindings. ConvertBack does the
 * same as Convert, so the direction is picked by the value's type: a Color gives text, and any
 * other value is read as a string, where null, empty or non-string input gives Color.Default.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Net.Shared.Converter
{
    /// <summary>
    /// Converts between colours and their "#AARRGGBB" text.
    /// </summary>
    public class ColorConverter : IValueConverter
    {
        public static Color Convert(string color) => string.IsNullOrEmpty(color) ? Color.Default : Color.FromHex(color);

        public static string Convert(Color color) => color.ToHex();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Color color ? Convert(color) : (object)Convert(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Convert(value, targetType, parameter, culture);
    }
}
