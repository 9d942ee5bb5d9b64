/*
 * Hosts the Garlatia screen. It creates a GarlatiaViewModel as binding context and a
 * GarlatiaValidator, and copies the validator's cached status text into the view model's
 * WarningText whenever that text changes. When the page appears it rebuilds these if Dispose
 * cleared them, waits for the view model to refresh the current location, then subscribes the
 * validator and passes the lifecycle call to locationView. Disappearing reverses the
 * subscriptions. A commissioning toolbar item is shown or hidden as the location's
 * IsComissioningAllowed flag changes, and toolbar clicks push the QR scanner, deployment or
 * settings pages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ElvaTo.Authentication;
using ElvaTo.Messaging.Helpers;
using ElvaTo.Messaging.Pages;
using ElvaTo.Models;
using ElvaTo.WatchList;
using ElvaTo.WatchList.Dependencies;
using ElvaTo.WatchList.EventArgs;
using ElvaTo.WatchList.Interfaces;
using ElvaTo.WebServices.RealTimeData.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.CustomControls;
using ElvaTo.Garlatia;
using Net.Shared.Helpers;
using ElvaTo.Core;
using ElvaTo.Interfaces;
using ElvaTo.Resources;

namespace ElvaTo.Garlatia
{
    public partial class GarlatiaPage : RootPage
    {
        private GarlatiaValidator _garlatiaHelper;
        private GarlatiaViewModel _viewModel;
        /// <summary>
        /// Created once in the constructor and then added to or removed from ToolbarItems as
        /// commissioning becomes allowed or not, so the same instance is reused each time.
        /// </summary>
        private readonly ToolbarItem _comissioningToolbarItem;

        public GarlatiaPage()
        {
            this.Title = AppResources.TitleGarlatia;
            InitializeComponent();
            // Initialize runs before _comissioningToolbarItem is assigned, so its own toolbar
            // refresh returns early; the refresh at the end of the constructor is the one that
            // first places the item.
            Initialize();

            // The settings item is added only in maintenance mode and is never removed afterwards.
            if (AppConfiguration.Config.MaintenanceMode)
            {
                var settingsToolbarItem = new ToolbarItem
                {
                    Text = AppResources.TitleGarlatiaSettings,
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 1
                };
                settingsToolbarItem.SetOnAppTheme<ImageSource>(ToolbarItem.IconImageSourceProperty, "environment.png", "environment_dark.png");
                settingsToolbarItem.Clicked += Settings_Clicked;
                this.ToolbarItems.Add(settingsToolbarItem);
            }

            _comissioningToolbarItem = new ToolbarItem
            {
                Text = AppResources.TitleGarlatiaGeotagsComissioning,
                Order = ToolbarItemOrder.Secondary,
                Priority = 1
            };
            _comissioningToolbarItem.SetOnAppTheme<ImageSource>(ToolbarItem.IconImageSourceProperty, "deployment.png", "deployment_dark.png");
            _comissioningToolbarItem.Clicked += Deployment_Clicked;
            RefreshComissioningToolbar();


        }

        /// <summary>
        /// Does nothing while a view model exists. After Dispose sets _viewModel to null, the next
        /// OnAppearing calls this again and builds a fresh view model and validator with their
        /// handlers.
        /// </summary>
        private void Initialize()
        {
            if (_viewModel != null)
            {
                return;
            }

            _viewModel = new GarlatiaViewModel();
            _garlatiaHelper = new GarlatiaValidator();
            _garlatiaHelper.Status.PropertyChanged += Status_PropertyChanged;

            this.BindingContext = _viewModel;

            _viewModel.CurrentLocationViewModel.IsComissioningAllowed.PropertyChanged += IsComissioningAllowed_PropertyChanged;
            RefreshComissioningToolbar();
        }

        private void IsComissioningAllowed_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RefreshComissioningToolbar();
        }

        private void RefreshComissioningToolbar()
        {
            // Covers the call made during construction, before the item exists, and any change
            // event arriving after Dispose.
            if(_viewModel == null || _comissioningToolbarItem == null)
            {
                return;
            }

            try
            {
                if (_viewModel?.CurrentLocationViewModel != null && _viewModel.CurrentLocationViewModel.IsComissioningAllowed.Value)
                {
                    // The Contains check stops the same item being added twice when the flag is
                    // raised again while already allowed.
                    if (this.ToolbarItems.Contains(_comissioningToolbarItem))
                    {
                        return;
                    }
                    this.ToolbarItems.Add(_comissioningToolbarItem);
                }
                else
                {
                    // Remove is also called when the item is absent; the collection is then left
                    // unchanged.
                    this.ToolbarItems.Remove(_comissioningToolbarItem);
                }
            }
            catch (Exception exc)
            {
                Messager.LogError("[GARLATIA]", exc);
            }
        }

        private void Status_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The validator can still raise a change after Dispose has cleared these fields.
            if (_viewModel == null || _garlatiaHelper == null)
                return;

            _viewModel.WarningText.Value = _garlatiaHelper.Status.Value;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Rebuilds state if the page was disposed and then shown again.
            Initialize();
            if(_viewModel != null)
            {
                // Awaited before subscribing, so the validator's handler is attached only after
                // the current location has been refreshed.
                await _viewModel.InitializeAsync();
            }

            _garlatiaHelper?.Subscribe();

            if (this.locationView != null)
            {
                this.locationView.OnAppearing();
            }
        }
        protected override void OnDisappearing()
        {
            // Detaching here stops server health updates from recomputing the status while the
            // page is hidden; OnAppearing subscribes again.
            _garlatiaHelper?.Unsubscribe();

            if (this.locationView != null)
            {
                this.locationView.OnDisappearing();
            }

            base.OnDisappearing();
        }

        async void QRCodes_Clicked(object sender, EventArgs args)
        {
            try
            {
                if (_viewModel == null)
                {
                    return;
                }

                // The scanner is opened only when the scanner page's own check allows it.
                if (!await QRScannerPage.CheckScanAllowed())
                {
                    return;
                }


                await this.Navigation.PushAsync(new QRScannerPage());
            }
            catch (Exception exc)
            {
                Messager.Error(exc);
            }
        }

        async void Deployment_Clicked(object sender, EventArgs args)
        {
            try
            {
                if(_viewModel == null)
                {
                    return;
                }

                var page = new DeploymentPage();
                await this.Navigation.PushAsync(page);

                // Checked again because the page may be disposed while the push is awaited, and
                // Dispose sets _viewModel to null.
                if(_viewModel == null)
                {
                    return;
                }

                // The deployment page is initialised after it is pushed, using the model of the
                // location currently shown.
                await page.Initialize(_viewModel.CurrentLocationViewModel.Model);
            }
            catch (Exception exc)
            {
                Messager.Error(exc);
            }
        }

        async void Settings_Clicked(object sender, EventArgs args)
        {
            if (_viewModel == null)
                return;            
                        
            await this.Navigation.PushAsync(new GarlatiaSettingsPage());            
        }

        public override void Dispose()
        {
            // Handlers are detached before disposal so a late change event cannot reach this page.
            if (_viewModel?.CurrentLocationViewModel != null)
            {
                _viewModel.CurrentLocationViewModel.IsComissioningAllowed.PropertyChanged -= IsComissioningAllowed_PropertyChanged;
            }

            if (_garlatiaHelper != null)
            {
                _garlatiaHelper.Status.PropertyChanged -= Status_PropertyChanged;
                _garlatiaHelper.Dispose();
                // Nulling the helper lets the null checks in the lifecycle and status handlers
                // skip it.
                _garlatiaHelper = null;
            }

            if (this.locationView != null)
            {
                this.locationView.Dispose();
            }

            _viewModel?.Dispose();
            // Cleared so that a later OnAppearing rebuilds it through Initialize.
            _viewModel = null;
            base.Dispose();
        }
    }
}
