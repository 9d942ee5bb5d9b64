/*
 * Shows the beacon tags from the shared environment's latest snapshot, sorted nearest first and
 * refreshed on each Changed event while the page is visible. OnAppearing subscribes and redraws at
 * once; OnDisappearing unsubscribes, so hidden pages get no updates. On Android a toolbar item
 * switches between all tags and known ones only, turning general ranging on or off to match.
 */
using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.Core;
using ElvaTo.Core.EventArg;
using ElvaTo.Interfaces.Positioning;
using ElvaTo.Garlatia.Dependencies;
using ElvaTo.Models;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia
{
    public partial class EnvironmentPage : ContentPage
    {
        /// <summary>
        /// When true, every tag is listed and general ranging stays on while the page is shown.
        /// </summary>
        private bool _detectAllBeacons;
        private GarlatiaEnvironment _environment;

        public EnvironmentPage()
        {
            InitializeComponent();
            
            _environment = Kernel.Get<GarlatiaEnvironment>();

            if (Device.RuntimePlatform == Device.Android)
            {
                var seeAllBeacons = new ToolbarItem
                {
                    Text = ElvaTo.Resources.AppResources.ButtonAllBeacons,
                };
                seeAllBeacons.Clicked += (a, b) =>
                {
                    _detectAllBeacons = !_detectAllBeacons;
                    seeAllBeacons.Text = _detectAllBeacons ? ElvaTo.Resources.AppResources.ButtonConfiguredBeacons : ElvaTo.Resources.AppResources.ButtonAllBeacons;
                    // The ?. skips the call when no beacon service is returned.
                    Kernel.Get<IBeaconService>(false)?.StartGeneralRanging(_detectAllBeacons);
                    // Redraws from the current GlobalSnapshot so the new filter shows without
                    // waiting for a Changed event.
                    GarlatiaEnvironment_Changed(null, new GarlatiaEnvironmentChangedEventArgs(false, _environment.GlobalSnapshot));
                };
                ToolbarItems.Add(seeAllBeacons);
            }
        }

        private void GarlatiaEnvironment_Changed(object sender, GarlatiaEnvironmentChangedEventArgs e)
        {
            if (_detectAllBeacons)
            {
                // Ascending Distance puts the nearest tag first, for example 0.5 before 2.0.
                TagsView.ItemsSource = e.Environment.Tags.OrderBy(b => b.Distance).ToList();
            }
            else
            {
                TagsView.ItemsSource = e.Environment.Tags.Where(b=>b.IsKnown).OrderBy(b => b.Distance).ToList();
            }
        }

        private async void QRCodes_Clicked(object sender, EventArgs args)
        {
            try
            {
                // Returns without navigating when scanning is not allowed.
                if (await QRScannerPage.CheckScanAllowed() == false)
                {
                    return;
                }
                await this.Navigation.PushAsync(new QRScannerPage());
            }
            catch (Exception ex)
            {
                // An async void handler cannot pass errors to its caller, so they are handed to
                // Messager.Error here.
                Messager.Error(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_environment != null)
            {
                _environment.Changed += GarlatiaEnvironment_Changed;
                if (_detectAllBeacons)
                {
                    // Restarts the ranging that OnDisappearing stopped.
                    Kernel.Get<IBeaconService>(false)?.StartGeneralRanging(_detectAllBeacons);
                }
                GarlatiaEnvironment_Changed(null, new GarlatiaEnvironmentChangedEventArgs(false, _environment.GlobalSnapshot));
            }
        }

        protected override void OnDisappearing()
        {
            if (_environment != null)
            {
                _environment.Changed -= GarlatiaEnvironment_Changed;
                if (_detectAllBeacons)
                {
                    // Stops ranging while hidden but keeps the flag set, so OnAppearing turns it
                    // back on.
                    Kernel.Get<IBeaconService>(false)?.StartGeneralRanging(false);
                }
            }
            base.OnDisappearing();
        }
    }
}
