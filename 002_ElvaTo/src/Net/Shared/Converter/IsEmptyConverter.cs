using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Net.Shared.Converter
{
    /// <summary>
    /// True for null, an empty string or an empty collection; Inverted gives the opposite.
    /// </summary>
    public class IsEmptyConverter : IValueConverter
    {
        public bool Inverted { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var empty = value == null || (value is string s && s.Length == 0) || (value is ICollection c && c.Count == 0);
            return empty != Inverted;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
