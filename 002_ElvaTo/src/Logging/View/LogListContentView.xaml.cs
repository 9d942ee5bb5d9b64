/*
 * Hosts the log list for a LogListViewModel and offers Time and Filter toolbar items that turn
 * user choices into subscription changes on that view model. A custom time range is entered in an
 * overlay, SvTimeFrameView, which dims the list while it is shown. Dispose unhooks the overlay
 * events, disposes the view model and clears it, and the handlers that check for null then do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Net.Shared.Helpers;

using ElvaTo.Logging.ViewModel;
using ElvaTo.Core.EventArg;
using ElvaTo.Resources;
using ElvaTo.Logging.Filtering;
using ElvaTo.Logging.Models;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;

namespace ElvaTo.Logging.View
{
    public partial class LogListContentView : ContentView, IDisposable
    {
        /// <summary>
        /// The view model is stored before InitializeComponent and then becomes the BindingContext,
        /// so XAML bindings resolve against it.
        /// </summary>
        public LogListContentView(LogListViewModel viewmodel)
        {
            ViewModel = viewmodel;

            InitializeComponent();

            BindingContext = ViewModel;
            SvTimeFrameView.Cancelled += SvTimeFrameView_Cancelled;
            SvTimeFrameView.Applied += SvTimeFrameView_Applied;
        }

        private void SvTimeFrameView_Applied(object sender, TimeframeChangedArgs args)
        {
            if (ViewModel == null)
                return;

            // Rejects a start after the end or a start in the future. For example, a start of
            // tomorrow shows an error and leaves the subscription unchanged.
            if (args.Start > args.End || args.Start > DateTime.Now)
            {
                Messager.Error(AppResources.ExceptionInvalidDates);
                return;
            }
            ViewModel?.ChangeSubscription(args.Start, args.End, args.Running);
        }

        private void SvTimeFrameView_Cancelled()
        {
            ItemListView.Opacity = 1;
            SvTimeFrameView.IsVisible = false;
        }

        public LogListViewModel ViewModel { get; private set; }

        private async void OpenFilter()
        {
            try
            {
                // The filterer starts from the current subscription filter, and every
                // FilterChanged event pushes the new parameters to the view model. Failures while
                // opening are shown as a toast.
                var filterer = new LogFilterer(ViewModel.Subscription.Filter);
                filterer.FilterChanged += (object sender, LogFiltersChangedArgs args) =>
                {
                    ViewModel?.ChangeSubscriptionParameters(args.Parameters);
                };
                await filterer.Open(Navigation);
            }
            catch (Exception x)
            {
                Messager.Toast(x);
            }
        }

        internal async void OpenTime()
        {
            var action = await Messager.ActionSheet(AppResources.TitleTimeframe, AppResources.ButtonCancel, null, QuickTimePicker.Times.ToArray());
            if (action == AppResources.ButtonCancel || ViewModel == null)
                return;

            // Custom shows the overlay prefilled with the current subscription range and dims the
            // list to half opacity. Cancelling restores full opacity and hides the overlay.
            if (action == AppResources.EnumTimeFilterCustom)
            {
                SvTimeFrameView.IsVisible = true;
                SvTimeFrameView.SetTimes(ViewModel.Subscription.Begin, ViewModel.Subscription.End);
                ItemListView.Opacity = 0.5;
            }
            else
            {
                // Quick choices compute start, end and the running flag from the chosen label, and
                // these go straight into the subscription.
                QuickTimePicker.CalculateStartAndEnd(action, out DateTime? timeStart, out DateTime? timeEnd, out bool isRunning);
                ViewModel.ChangeSubscription(timeStart.Value, timeEnd.Value, isRunning);
            }

            // The header shows the chosen label, for Custom too, before any range is applied.
            ViewModel.AdditionalHeaderText = action;
        }

        public void Dispose()
        {
            SvTimeFrameView.Cancelled -= SvTimeFrameView_Cancelled;
            SvTimeFrameView.Applied -= SvTimeFrameView_Applied;

            ViewModel?.Dispose();
            ViewModel = null;
            BindingContext = null;
        }

        /// <summary>
        /// Builds a new list on each read. Icons switch between light and dark images with the app
        /// theme.
        /// </summary>
        public IEnumerable<ToolbarItem> ToolbarItemsForView
        {
            get
            {
                return new List<ToolbarItem>
                {
                    new ToolbarItem(AppResources.ButtonTime, string.Empty, OpenTime, ToolbarItemOrder.Default, 0).SetOnAppTheme<ToolbarItem, ImageSource>(MenuItem.IconImageSourceProperty, "ToolbarTime.png", "ToolbarTime_dark.png"),
                    new ToolbarItem(AppResources.ButtonFilter, string.Empty, OpenFilter, ToolbarItemOrder.Default, 0).SetOnAppTheme<ToolbarItem, ImageSource>(MenuItem.IconImageSourceProperty, "ToolbarFilter.png", "ToolbarFilter_dark.png"),
                };
            }
        }
    }
}
