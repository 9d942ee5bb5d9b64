/*
 * Wraps a TrendContentView in a page: it takes the view's toolbar items as its own, hands the
 * given plot model to the view, and forwards back-button, appearance and dispose calls to it.
 */
using System;
using ElvaTo.CustomControls;
using ElvaTo.Resources;
using ElvaTo.Trend.Models;
using Xamarin.Forms;

namespace ElvaTo.Trend.Page
{
    public class TrendContentPage : KeyboardPage, IDisposable
    {
        private TrendContentView ContentView => Content as TrendContentView;

        public TrendContentPage(TrendPlotModel plotModel)
        {
            Title = AppResources.TitleTrend;
            // The view is built without a model and receives it through PlotModel below, after its
            // toolbar items are copied.
            var content = new TrendContentView(null);
            foreach (var item in content.ToolbarItemsForView)
                ToolbarItems.Add(item);
            Content = content;
            ContentView.PlotModel = plotModel;
        }
        public override bool CancelBackButton()
        {
            // Back closes the open side panel when one is showing and goes no further; otherwise
            // the base page decides.
            if (ContentView != null && ContentView.TryClose()) return true;
            return base.CancelBackButton();
        }
        protected override void OnAppearing()
        {
            ContentView?.OnAppearing();
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            ContentView?.OnDisappearing();
            base.OnDisappearing();
        }
        public override void Dispose()
        {
            ContentView?.Dispose();
        }
    }
}
