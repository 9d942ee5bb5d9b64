/*
 * Classifies SvExpander.ExpandDirection values: Down and Up count as vertical, and Down and Right
 * count as regular order. Any other value makes both methods return false.
 */
using System.CodeDom;
using ElvaTo.CustomControls;

namespace ElvaTo.CustomControls {
    public static class ExpandDirectionExtensions {
        public static bool IsVertical(this SvExpander.ExpandDirection orientation) {
            return orientation == SvExpander.ExpandDirection.Down || orientation == SvExpander.ExpandDirection.Up;
        }

        public static bool IsRegularOrder(this SvExpander.ExpandDirection orientation) {
            return orientation == SvExpander.ExpandDirection.Down || orientation == SvExpander.ExpandDirection.Right;
        }
    }
}
