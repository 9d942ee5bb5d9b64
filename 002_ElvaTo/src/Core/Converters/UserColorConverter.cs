/*
 * Supplies colors for chat messages. Convert gives a message from the current user on the current
 * device the color of the cell passed as the converter parameter, and gives every other message a
 * fixed White10 color. FindColor is a separate static helper that picks a random entry from a
 * shared palette of 26 colors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using ElvaTo.Interfaces;
using Messaging.Shared.Models;
using ElvaTo.Core.Const;
using ElvaTo.Helpers;
using Xamarin.Forms;
using Net.Shared.Helpers;
namespace ElvaTo.Core.Converters {
    public class UserColorConverter : IValueConverter
    {
        /// <summary>
        /// FindColor reads this palette; the list is public and static, so all callers share any
        /// entries added or replaced.
        /// </summary>
        public static List<Color> DefaultColors = new List<Color>
        {
          Color.FromHex("#FF3B30"),
          Color.FromHex("#4CD964"),
          Color.FromHex("#FF2D55"),
          Color.FromHex("#FF9500"),
          Color.FromHex("#FFCC00"),
          Color.FromHex("#5AC8FA"),
          Color.FromHex("#007AFF"),
          Color.FromHex("#C000A0"),
          Color.FromHex("#5B5B5B"),
          Color.FromHex("#FF6F18"),
          Color.FromHex("#36D17E"),
          Color.FromHex("#FF4293"),
          Color.FromHex("#D68C2A"),
          Color.FromHex("#E1CF00"),
          Color.FromHex("#62AFE7"),
          Color.FromHex("#3A82FF"),
          Color.FromHex("#67269A"),
          Color.FromHex("#86898C"),
          Color.FromHex("#FFA200"),
          Color.FromHex("#20C997"),
          Color.FromHex("#FF57D2"),
          Color.FromHex("#AD8253"),
          Color.FromHex("#C2D100"),
          Color.FromHex("#6A96D4"),
          Color.FromHex("#7389FF"),
          Color.FromHex("#0D4C94")
        };

        /// <summary>
        /// The current user and device ID must be set to match the Sender and DeviceID of the
        /// user's own messages.
        /// </summary>
        public string CurrentUser { get; set; }
        public string CurrentDeviceID { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var message = value as Message;

            // The parameter has to be an IMessageCell; otherwise messageCell is null and reading
            // UserColor throws, even for non-message values.
            var messageCell = parameter as IMessageCell;

            var mycolor = messageCell.UserColor;

            // A null message, a different sender or a different device ID each fall back to
            // White10, and the string comparisons ignore case under the current culture.
            return 
                message != null &&
                string.Equals(message.Sender, CurrentUser, StringComparison.CurrentCultureIgnoreCase) &&
                string.Equals(message.DeviceID, CurrentDeviceID, StringComparison.CurrentCultureIgnoreCase) ? 
                mycolor : Color.FromHex(AppHexColors.White10);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Draws an index from 0 up to the palette Count, so repeated calls can return different
        /// colors for the same text.
        /// </summary>
        public static Color FindColor(string text)
        {
            return DefaultColors[Misc.Rand.Next(0, DefaultColors.Count)];
        }
    }
}
