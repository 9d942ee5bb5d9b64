/*
 * Shows one server account with its login and status views, wrapping the given TaldaTec, or a new
 * one with the configured default alias and host, in a ServerEditViewModel. The edit toolbar item
 * appears only when the account is logged out, idle and not read-only, and it is re-evaluated
 * whenever LoggedIn or IsBusy raise PropertyChanged. A new server opens the editing page
 * automatically on first appearance. On iOS, appearing can trigger a one-off network request to
 * the server's host. Disposal raises Closing with the view model's IsValid.
 */
using System;
using Net.Shared.Helpers;
using Net.Shared;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.CustomControls;
using ElvaTo.Exceptions;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Accounts.EditAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServerLoginPage : KeyboardPage, IDisposable
    {
        /// <summary>
        /// Cleared on the first appearance so that returning from the editing page does not push it
        /// again.
        /// </summary>
        private bool isNewServer;
        public ServerEditViewModel ViewModel { get ; }
        public EventHandler<bool> Closing;
        /// <summary>
        /// Static: once the network check raises BrareTec, later pages skip the check for the
        /// rest of the process.
        /// </summary>
        private static bool permissionAsked;
        
        public ServerLoginPage(TaldaTec server)
        {
            isNewServer = server == null;
            var init = server ?? new TaldaTec{
                Alias = AppConfiguration.Config.DefaultAlias,
                Host = AppConfiguration.Config.DefaultHostname
            } ;

            ViewModel = new ServerEditViewModel(init);
            BindingContext = ViewModel;

            InitializeComponent();
            CheckToolbar();

            ViewModel.LoggedIn.PropertyChanged += (s, e) => CheckToolbar();
            ViewModel.IsBusy.PropertyChanged += (s, e) => CheckToolbar();
        }

        private void CheckToolbar()
        {
            // Clearing first keeps the edit item from being added twice.
            ToolbarItems.Clear();

            if (!ViewModel.LoggedIn.Value && !ViewModel.IsBusy.Value && !ViewModel.Server.ReadOnly)
            {
                ToolbarItems.Add(EditItem);
            }
        }

        private async void EditButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ServerEditingPage(ViewModel));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ServerLoginView.OnAppearing();
            ServerStatusView.OnAppearing();
            
            // Runs only on iOS and is skipped for the rest of the process once permissionAsked is
            // set.
            if (Device.RuntimePlatform == Device.iOS && !permissionAsked)
            {
                NetworkPermissionCheck();
            }

            //Automatically goes to the edit page if it is a new page
            if (isNewServer)
            {
                isNewServer = false;
                await Navigation.PushAsync(new ServerEditingPage(ViewModel));
            }
        }

        private async void NetworkPermissionCheck()
        {
            try
            {
                // Counts the stored accounts; when there are none, no request is made.
                var featureCount = Kernel.Get<IAccountManagement>(true).Accounts.Count;
                if (featureCount == 0)
                {
                    return;
                }

                ElvaTo.WebClient.WebClient wc = new();
                // The returned HTML is discarded; the request is made only for the exceptions it
                // may raise.
                await wc.GetHtml(ViewModel.Server.Hostname, true, default, 0, ViewModel.Server.LifeToken);
            }
            catch (BrareTec e)
            {
                Messager.LogError("[NETWORK]", e.Message);
                permissionAsked = true;
            }
            catch (Exception e)
            {
                Messager.LogError("[NETWORK]", e.Message);
            }
        }

        public override void Dispose()
        {
            // Closing receives false when there is no view model.
            Closing?.Invoke(this, ViewModel?.IsValid??false);
        }
    }
}
