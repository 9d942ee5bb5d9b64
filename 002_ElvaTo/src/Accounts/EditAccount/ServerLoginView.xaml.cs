/*
 * Hosts the server login form, refreshing the view model's WiFiId on appearing and on connectivity
 * events, and restyling itself when the theme or size changes. OnAppearing subscribes to theme
 * events and, only in maintenance mode, to connectivity events. OnDisappearing removes them all,
 * so the two calls must stay paired.
 */
using System;

using ElvaTo.Core.AppConfiguration;
using ElvaTo.Core.Converters;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Accounts.EditAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServerLoginView : ContentView, IDisappearable
    {
        public ServerLoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null whenever BindingContext is not a ServerEditViewModel, which is why every use goes
        /// through ?.
        /// </summary>
        ServerEditViewModel ViewModel => BindingContext as ServerEditViewModel;


        public void OnAppearing()
        {
            ViewModel?.WiFiId?.UpdateCache();
            AppHexColors.ThemeChanged += AppHexColors_ThemeChanged;
            if (CrossConnectivity.Current != null && Config.MaintenanceMode)
            {
                CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
                CrossConnectivity.Current.ConnectivityTypeChanged += Current_ConnectivityTypeChanged;
            }
        }
        public void OnDisappearing()
        {
            AppHexColors.ThemeChanged -= AppHexColors_ThemeChanged;
            // Removal skips the maintenance-mode check because detaching a handler that was never
            // attached does nothing.
            if (CrossConnectivity.Current != null)
            {
                CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
                CrossConnectivity.Current.ConnectivityTypeChanged -= Current_ConnectivityTypeChanged;
            }
        }
        private void Current_ConnectivityTypeChanged(object sender, ConnectivityTypeChangedEventArgs e)
        {
            ViewModel?.WiFiId?.UpdateCache();
        }

        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            ViewModel?.WiFiId?.UpdateCache();
        }


        void AppHexColors_ThemeChanged(object sender, EventArgs e)
        {
            // Reads Theme30 afresh on each change so the button follows the current theme.
            ConnectButton.BackgroundColor = Color.FromHex(AppHexColors.Theme30);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // With 1000x800, 1000 < 1200 gives 25-unit margins and a visible logo. With 1400x800,
            // the wide layout uses side margins of 100 and hides the logo.
            MiddlePanel.Margin = width < height * 1.5 ? new Thickness(25) : new Thickness(100, 0, 100, 0);
            ThemedLogo.IsVisible = width < height * 1.5;
        }
    }



}
