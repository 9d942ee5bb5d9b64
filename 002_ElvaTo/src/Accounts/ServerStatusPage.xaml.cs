/*
 * Shows the given server object, which must not be null, as the page's binding context.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo.Models;

namespace ElvaTo.Accounts
{
    public partial class ServerStatusPage : ContentPage
    {
        private readonly TaldaTec _server;

        public ServerStatusPage(TaldaTec server)
        {
            _server = server ?? throw new ArgumentNullException(nameof(server));

            InitializeComponent();
            BindingContext = _server;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The panel's Cleanup runs every time the page disappears.
            StatusPanel.Cleanup();
        }
    }
}
