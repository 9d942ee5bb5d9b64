/*
 * Colors a quality reading: Good and GoodLocalOverride map to the app's Black01 color, while any
 * other quality, or a value that is not a Quality, maps to red.
 */
using System;
using System.Globalization;
using ElvaTo.Core.Const;
using ElvaTo.Helpers;
using Xamarin.Forms;
namespace ElvaTo.Core.Converters {
    public class IsGoodQualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is Quality quality &&
        (quality == Quality.Good || quality == Quality.GoodLocalOverride) ? Color.FromHex(AppHexColors.Black01) : Color.Red;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

}
