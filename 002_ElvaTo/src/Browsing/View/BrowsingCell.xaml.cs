/*
 * Row view for the browsing list; after loading its layout, it forwards the touch frame's
 * long-press and tap events to whatever cell view model is currently bound.
 */
using ElvaTo.Browsing.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Browsing.View
{
    public partial class BrowsingCell : ViewCell
    {
        public IBrowsingCellViewModel ViewModel => BindingContext as IBrowsingCellViewModel;

        public BrowsingCell()
        {
            InitializeComponent();

            TouchSupportFrameBrowsing.LongPress += (sender, args) => ViewModel?.OnLongPress(sender, args);
            TouchSupportFrameBrowsing.Tapped += (sender, args) => ViewModel?.OnTapped(sender, args);
        }
    }
}
