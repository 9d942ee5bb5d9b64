/*
 * A list cell whose content InitializeComponent loads from the paired XAML markup.
 */
using ElvaTo.Helpers.Gestures;
using Xamarin.Forms;

namespace ElvaTo.Alarming.Inbox.View
{
    public partial class InboxCellView : ViewCell
    {
        public InboxCellView()
        {
            InitializeComponent();
        }
    }
}
