using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElvaTo.Helpers
{
    /// <summary>
    /// Shows an enum value as the localized text its DescriptionAttribute names, else as its name.
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public static readonly EnumDescriptionConverter Instance = new EnumDescriptionConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            return AttributeHelper.GetEnumAttribute<DescriptionAttribute>(value.GetType(), value)?.Description ?? value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
