/*
 * Code-behind for a header view where tapping the bookmark frame toggles the bound variable's
 * bookmark, and a property reports whether the watch-list page is supported.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.VariableDetails.ViewModel;

namespace ElvaTo.VariableDetails.View
{
    public partial class VariableHeaderView : ContentView
    {
        public VariableHeaderView()
        {
            InitializeComponent();
        }

        async void TouchSupportFrameBookmark_Tapped(object sender, EventArgs e)
        {
            var viewModel = this.BindingContext as VariableViewModel;
            await viewModel?.ReverseBookmark();
        }

        /// <summary>
        /// Evaluated on each read, so it returns PageHandler's current answer; nothing in this
        /// class raises a change notification for it.
        /// </summary>
        public bool WatchListSupported => ElvaTo.ApplicationMenu.PageHandler.IsPageSupported(ApplicationMenu.ApplicationPages.WatchList);
    }
}
