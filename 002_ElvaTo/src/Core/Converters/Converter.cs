/*
 * Gives XAML and code one shared instance of each value converter, and adds a generic converter
 * between a value and its position in a fixed list. Each static property builds its converter on
 * first read and returns that same object afterwards. The inverted variants are separate instances
 * of the same class with a flag set or their output values swapped, so they never share a
 * configured instance with the plain ones.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Net.Shared.Converter;
using ElvaTo.Models;
using ElvaTo.WebClient;
using Xamarin.Forms;

namespace ElvaTo.Core.Converters
{
    public static class Converter
    {
        private static IsFalseConverter _isFalse;
        public static IsFalseConverter IsFalse => _isFalse ?? (_isFalse = new IsFalseConverter());

        private static IsTrueConverter _isTrue;
        public static IsTrueConverter IsTrue => _isTrue ?? (_isTrue = new IsTrueConverter());

        private static IsEmptyConverter _isNotEmpty;
        /// <summary>
        /// Same class as IsEmpty, but with Inverted set so it gives the opposite answer; it has its
        /// own field so the two instances stay apart.
        /// </summary>
        public static IsEmptyConverter IsNotEmpty => _isNotEmpty ?? (_isNotEmpty = new IsEmptyConverter() { Inverted = true });

        private static IsEmptyConverter _isEmpty;
        public static IsEmptyConverter IsEmpty => _isEmpty ?? (_isEmpty = new IsEmptyConverter());

        private static IsEqualToParamConverter _isEqualToParamConverter;
        public static IsEqualToParamConverter IsEqualToParamConverter => _isEqualToParamConverter ?? (_isEqualToParamConverter = new IsEqualToParamConverter());

        private static IsEqualToParamConverter _isNotEqualToParamConverter;
        /// <summary>
        /// Reuses IsEqualToParamConverter with its output values swapped, so a match yields false
        /// and a mismatch yields true.
        /// </summary>
        public static IsEqualToParamConverter IsNotEqualToParamConverter => _isNotEqualToParamConverter ?? (_isNotEqualToParamConverter =
                                                                                new IsEqualToParamConverter() { TrueValue = false, FalseValue = true });

        private static MessageLayoutConverter _messageLayoutConverter;
        public static MessageLayoutConverter MessageLayoutConverter => _messageLayoutConverter ?? (_messageLayoutConverter = new MessageLayoutConverter());

        private static MessageSenderGridColumnConverter _messageSenderGridColumnConverter;
        public static MessageSenderGridColumnConverter MessageSenderGridColumnConverter => _messageSenderGridColumnConverter
                                                                                  ?? (_messageSenderGridColumnConverter = new MessageSenderGridColumnConverter());

        private static UserColorConverter _userColorConverter;
        public static UserColorConverter UserColorConverter => _userColorConverter
                                                                                  ?? (_userColorConverter = new UserColorConverter());

        /// <summary>
        /// Fully qualified because Xamarin.Forms, which is also imported, has its own
        /// ColorConverter.
        /// </summary>
        private static Net.Shared.Converter.ColorConverter _colorConverter;
        public static Net.Shared.Converter.ColorConverter ColorConverter => _colorConverter
                                                       ?? (_colorConverter = new Net.Shared.Converter.ColorConverter());

        private static PermissionsToStringConverter _permissionsToString;
        public static PermissionsToStringConverter PermissionsToString => _permissionsToString
                                                       ?? (_permissionsToString = new PermissionsToStringConverter());

        private static UtcToLocalDateTimeConverter _utcToLocalDateTimeConverter;
        public static UtcToLocalDateTimeConverter UtcToLocalDateTimeConverter => _utcToLocalDateTimeConverter
                                                       ?? (_utcToLocalDateTimeConverter = new UtcToLocalDateTimeConverter());

        private static IsGoodQualityConverter _isGoodQuality;
        public static IsGoodQualityConverter IsGoodQuality => _isGoodQuality
                                                       ?? (_isGoodQuality = new IsGoodQualityConverter());
    }

    /// <summary>
    /// Maps a value to its index in the list given at construction, and maps an index back to the
    /// value. The list is held by reference.
    /// </summary>
    public class EnumToIndexConverter<T> : IValueConverter
    {
        private readonly IList<T> mItems;

        public EnumToIndexConverter(IList<T> items)
        {
            this.mItems = items;
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // IndexOf uses the list's equality, and a value that is not in the list gives -1. With
            // items [A, B, C], B converts to 1 and 1 converts back to B.
            T enumValue = (T)value;
            return mItems.IndexOf(enumValue);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            int intValue = (int)value;
            // -1, which Convert returns for unknown values, maps back to default(T) rather than
            // throwing; any other out-of-range index throws from ElementAt.
            return intValue == -1 ? default(T) : mItems.ElementAt(intValue);
        }
    }

}
