/*
 * Two converters map a bound value to TrueValue or FalseValue by its boolean state; with the
 * default true and false results, IsTrueConverter passes a bool through and IsFalseConverter
 * inverts it.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace ElvaTo.Core.Converters {

    public class IsTrueConverter : IValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }
        public IsTrueConverter()
        {
            TrueValue = true;
            FalseValue = false;
        }
        /// <summary>
        /// Only a boxed boolean true gives TrueValue; null, false or any non-bool value gives
        /// FalseValue.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        (value as bool?) == true ? TrueValue : FalseValue;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
    public class IsFalseConverter : IValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }
        public IsFalseConverter()
        {
            TrueValue = true;
            FalseValue = false;
        }
        /// <summary>
        /// This is the negation of the check in IsTrueConverter: null and non-bool values count as
        /// not true and give TrueValue.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        (value as bool?) != true ? TrueValue : FalseValue;

        /// <summary>
        /// Neither converter supports conversion back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

}
