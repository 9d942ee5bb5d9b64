/*
 * Maps a match to TrueValue and a mismatch to FalseValue, like the Value-based converter, but
 * compares the bound value with the binding's converter parameter, so one instance can serve
 * several bindings.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Net.Shared.Helpers;
using Xamarin.Forms;
namespace ElvaTo.Core.Converters {

    public class IsEqualToParamConverter : IValueConverter {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }
        public IsEqualToParamConverter()
        {
            TrueValue = true;
            FalseValue = false;
        }
        /// <summary>
        /// TrueValue and FalseValue are plain object properties, so markup can set them to
        /// non-boolean results.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value.IsEqual(parameter) ? TrueValue : FalseValue;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
