/*
 * Content view for one watch list, created either without a binding context or bound to a given
 * item view model.
 */
using ElvaTo.WatchList.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.WatchList.View
{
    public partial class WatchListContentView : ContentView
    {
        public WatchListContentView() 
            => InitializeComponent();

        public WatchListContentView(WatchListViewModel viewmodel) : this() 
            => BindingContext = viewmodel;
    }
}
