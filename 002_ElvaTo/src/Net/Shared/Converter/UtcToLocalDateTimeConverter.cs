using System;
using System.Globalization;
using Xamarin.Forms;

namespace Net.Shared.Converter
{
    /// <summary>
    /// Shows a UTC time in local time, formatted with the binding's parameter when one is given.
    /// </summary>
    public class UtcToLocalDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime date))
                return value;
            var local = DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
            return parameter is string format ? local.ToString(format, culture) : (object)local;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTime date ? date.ToUniversalTime() : value;
    }
}
