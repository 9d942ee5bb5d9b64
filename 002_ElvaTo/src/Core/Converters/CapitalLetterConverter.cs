/*
 * Changes the case of a bound string. Parameter "U" uppercases and is the default when the
 * parameter is null, "L" lowercases, and any other parameter returns the string unchanged;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElvaTo.Core.Converters
{
	public class CapitalLetterConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null) return null;

			// The parameter is upper-cased first, so "l" and "L" both lowercase.
			switch ((parameter == null ? "u" : System.Convert.ToString(parameter)).ToUpper())
			{
				case "U": return ((string)value).ToUpper();
				case "L": return ((string)value).ToLower();
			}

			return (string)value;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
