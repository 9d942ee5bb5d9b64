/*
 * Binding converter that compares the bound value with its own Value property and returns
 * TrueValue on a match, FalseValue otherwise; both results default to booleans.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Net.Shared.Helpers;
using Xamarin.Forms;
namespace ElvaTo.Core.Converters {

    public class IsEqualToConverter : IValueConverter {
        public object Value { get; set; }
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }
        public IsEqualToConverter()
        {
            TrueValue = true;
            FalseValue = false;
        }
        /// <summary>
        /// The comparison goes through the IsEqual helper, and the converter parameter is ignored.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value.IsEqual(Value) ? TrueValue : FalseValue;

        /// <summary>
        /// The conversion is one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
