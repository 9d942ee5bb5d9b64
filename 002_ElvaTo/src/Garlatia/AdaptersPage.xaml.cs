/*
 * Lists the adapters known to the globally registered adapter manager, one row each, with check
 * and close icons whose visibility binds to the adapter's Enabled value. While the page is
 * visible, a timer asks the manager to refresh adapter state every 3 seconds. A generation counter
 * makes sure only the newest timer keeps running.
 */
using ElvaTo.CustomControls;
using ElvaTo.Interfaces;
using ElvaTo.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia
{

    public partial class AdaptersPage : ContentPage
    {
        /// <summary>
        /// Can be null when no IAdapterManager is registered. The page then shows no rows, and
        /// every refresh call is skipped.
        /// </summary>
        private readonly IAdapterManager manager;
        private bool timerWorking = false;
        /// <summary>
        /// Counts timers started. Each timer captures its own number and keeps running only while
        /// it is the latest.
        /// </summary>
        private int timerGeneration = 0;
        public AdaptersPage()
        {
            InitializeComponent();
            manager = DependencyService.Get<IAdapterManager>(DependencyFetchTarget.GlobalInstance);

            if (manager != null)
            {
                // Rows are built once here, so the list reflects the adapters available when the
                // page was constructed.
                foreach (var adptr in manager.GetAvailableAdapters())
                {
                    this.tableSection.Add(AddAdapterItem(adptr));
                }

            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            manager?.RefreshAdapterState();
            // Appearing again while the timer is still active reuses that timer instead of
            // starting a second one.
            if (timerWorking)
                return;

            timerWorking = true;
            // Example: the first appearance starts generation 1. The page disappears and then
            // reappears within 3 seconds, which starts generation 2. The old timer's next tick
            // evaluates true && 1 == 2 and stops, so only one timer survives.
            var generation = ++timerGeneration;
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                manager?.RefreshAdapterState();
                // Returning false ends the timer, so after OnDisappearing it stops at its next
                // tick, up to 3 seconds later; a timer replaced by a newer one stops likewise.
                return timerWorking && generation == timerGeneration;
            });
        }

        protected override void OnDisappearing()
        {
            timerWorking = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Builds a row with the adapter's icon and name, then two status icons. The check binds
        /// IsVisible directly to Enabled's Value, and the close icon binds the same value through
        /// Converter.IsFalse.
        /// </summary>
        private ViewCell AddAdapterItem(Adapter adapter)
        {
            var cell = new ViewCell();
            cell.View = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(15, 10),
                Orientation = StackOrientation.Horizontal,

                VerticalOptions = LayoutOptions.Center,
                Children = {
                    new ThemedIcon
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        WidthRequest = 20,
                        HeightRequest = 20,
                        Source = adapter.Image,
                        Foreground = Color.FromHex(Helpers.AppHexColors.Black01)
                    },
                    new Label
                    {
                        Text = adapter.Name,
                        TextColor = Color.FromHex(Helpers.AppHexColors.Black01),
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    },
                    Core.Misc.Bind(new DrabeLia
                    {
                        HorizontalOptions = LayoutOptions.End,
                        WidthRequest = 20, HeightRequest = 20,
                        EmbeddedSource = "ElvaTo.Resources.check.png"
                    }, IsVisibleProperty, new Binding("Value") { Source = adapter.Enabled }),
                    Core.Misc.Bind(new DrabeLia
                    {
                        HorizontalOptions = LayoutOptions.End,
                        WidthRequest = 20, HeightRequest = 20,
                        EmbeddedSource = "ElvaTo.Resources.close.png"
                    }, IsVisibleProperty, new Binding("Value") { Converter = Core.Converters.Converter.IsFalse, Source = adapter.Enabled })
                }

            };
            return cell;
        }

    }
}
