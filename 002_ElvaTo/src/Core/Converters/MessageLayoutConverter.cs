/*
 * Picks a per-message value depending on whether a chat message came from the current user on the
 * current device. The generic base compares the sender and device ID with CurrentUser and
 * CurrentDeviceID, which need to be set before binding. The two subclasses preset the three result
 * values, one for horizontal alignment and one for grid column.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Messaging.Shared.Models;
using Xamarin.Forms;

namespace ElvaTo.Core.Converters
{
    public class MessageLayoutConverter : MessageGenericLayoutConverter {
        public MessageLayoutConverter()
        {
            this.CurrentUserValue = LayoutOptions.End;
            this.OtherUserValue = LayoutOptions.Start;
            this.FallbackValue = LayoutOptions.Center;
        }
    }
    public class MessageSenderGridColumnConverter : MessageGenericLayoutConverter {
        public MessageSenderGridColumnConverter()
        {
            // Column 2 is for own messages, 0 for other users' messages, and 1 for values that are
            // not messages.
            this.CurrentUserValue = 2;
            this.OtherUserValue = 0;
            this.FallbackValue = 1;
        }
    }
    public class MessageGenericLayoutConverter : IValueConverter
    {
        public string CurrentUser { get; set; }
        public string CurrentDeviceID { get; set; }
        public object CurrentUserValue { get; set; }
        public object OtherUserValue { get; set; }
        public object FallbackValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and non-Message values get FallbackValue.
            if (value is Message message == false)
                return FallbackValue;

            // Both the sender name and the device ID must match, ignoring case under the current
            // culture, so the same user on another device counts as another user.
            return
                string.Equals(message.Sender, CurrentUser, StringComparison.CurrentCultureIgnoreCase) == false ||
                string.Equals(message.DeviceID, CurrentDeviceID, StringComparison.CurrentCultureIgnoreCase) == false ?
                    OtherUserValue : CurrentUserValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
