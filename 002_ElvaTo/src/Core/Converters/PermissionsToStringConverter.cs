/*
 * Turns a PermissionLevels value into a localized label from AppResources for display; the
 * conversion is one-way.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Messaging.Shared.Models;
using ElvaTo.Resources;
using Xamarin.Forms;
namespace ElvaTo.Core.Converters {
    public class PermissionsToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast throws if the bound value is null or a boxed value of an
            // incompatible type.
            switch ((PermissionLevels)value)
            {
                case PermissionLevels.Owner:
                    return AppResources.EnumAccessLevelOwner;
                case PermissionLevels.Admin:
                    return AppResources.EnumAccessLevelAdmin;
                case PermissionLevels.Write:
                    // The Write level is shown with the guest label.
                    return AppResources.EnumAccessLevelGuest;
                case PermissionLevels.Read:
                    return AppResources.EnumAccessLevelReadonly;
            }
            // Levels without a case, such as undefined numeric values, show a question mark.
            return "?";

        }
		
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
