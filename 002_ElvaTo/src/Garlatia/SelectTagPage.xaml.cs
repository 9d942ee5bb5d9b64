/*
 * Lets the user pick a nearby tag from the geo environment. While the page is visible it listens
 * to environment changes, turns general beacon ranging on and renders the current global snapshot
 * at once; each change then refills the list. Tapping a tag stores it and closes the page.
 * Selected is raised from Dispose, and only when a tag was chosen.
 */
using Net.Shared.Helpers;
using Net.Shared;
using ElvaTo.Core.EventArg;
using ElvaTo.Garlatia.Dependencies;
using ElvaTo.Models;
using ElvaTo.CustomControls;
using ElvaTo.Interfaces.Positioning;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTagPage : RootPage, IDisposable
    {
        /// <summary>
        /// Tags whose PhysicalID matches any entry here, ignoring case, are left out of the list.
        /// </summary>
        public List<string> ExcludeIDs { get; set; } = new List<string>();

        public TemporaryObject SelectedTag { get; set; }

        public event EventHandler<TemporaryObject> Selected;

        private GarlatiaEnvironment _environment;

        public SelectTagPage() : base()
        {
            InitializeComponent();
            _environment = Kernel.Get<GarlatiaEnvironment>();
        }

        void GarlatiaEnvironment_Changed(object sender, GarlatiaEnvironmentChangedEventArgs e)
        {
            // GPS entries are dropped and the rest are sorted by ascending Distance.
            this.TagsView.ItemsSource = e.Environment
                .Tags
                .Where(x => !(x is GpsModel))
                .Where(x => !ExcludeIDs.Contains(x.PhysicalID, StringComparer.OrdinalIgnoreCase))
                .OrderBy(b => b.Distance)
                .ToList();
        }

        private async void QRCodes_Clicked(object sender, EventArgs args)
        {
            try
            {
                if (!await QRScannerPage.CheckScanAllowed())
                {
                    return;
                }

                // The scanner page handles the result in its default Id mode, which reports the
                // code to the environment; this page does not subscribe to Scanned.
                await this.Navigation.PushAsync(new QRScannerPage() { WarnOnUnknownTags = false }, true);
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_environment != null)
            {
                _environment.Changed += GarlatiaEnvironment_Changed;
                Kernel.Get<IBeaconService>(false)?.StartGeneralRanging(true);
                // Renders the current snapshot immediately instead of waiting for the next Changed
                // event.
                GarlatiaEnvironment_Changed(null, new GarlatiaEnvironmentChangedEventArgs(false, _environment.GlobalSnapshot));
            }
        }

        protected override void OnDisappearing()
        {
            if (_environment != null)
            {
                _environment.Changed -= GarlatiaEnvironment_Changed;
                Kernel.Get<IBeaconService>(false)?.StartGeneralRanging(false);
            }

            base.OnDisappearing();
        }

        private async void TagsView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                SelectedTag = e.SelectedItem as TemporaryObject;
                // A deselection, or an item that is not a TemporaryObject, leaves SelectedTag null
                // and keeps the page open.
                if (SelectedTag == null)
                {
                    return;
                }

                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            try
            {
                if (SelectedTag == null)
                {
                    return;
                }

                // Raised after base disposal rather than on tap, so listeners get the choice only
                // once the page is disposed.
                Selected?.Invoke(this, SelectedTag);
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }
    }
}
