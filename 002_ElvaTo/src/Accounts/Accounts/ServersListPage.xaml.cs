/*
 * Lists the accounts held by an account manager and lets the user open one, add one by hand, or
 * register one from a scanned QR code. The page binds to the manager's Accounts collection itself
 * and listens to its change events only while visible, re-raising a Servers property change so the
 * list refreshes. Adding is gated twice: the toolbar items exist only when restrictions allow
 * adding accounts, and both add handlers re-check that flag. Both add paths return early while the
 * status view is loading, so a registration in progress blocks further scans or additions.
 */
using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.Accounts.EditAccount;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Garlatia;
using ElvaTo.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Resource = ElvaTo.Resources.AppResources;

namespace ElvaTo.Accounts.Accounts
{
    public partial class ServersListPage : RootPage, IExtraDataReceiver
    {
        /// <summary>
        /// Supplies the Servers list, the duplicate lookup and the account count used by the add
        /// limit.
        /// </summary>
        private readonly IAccountManagement _serverManagement;

        #region --Commands--

        public Command AddServerCommand { get; private set; }
        public Command ScanServerCommand { get; private set; }

        #endregion

        #region --Properties --

        /// <summary>
        /// Holds the same collection reference as the manager's Accounts, assigned once, so changes
        /// are surfaced by re-raising this property rather than by replacing it.
        /// </summary>
        public IList<TaldaTec> Servers { get; private set; }

        public bool ShowContextActions { get; set; }

        #endregion

        /// <summary>
        /// Resolves the account manager from Kernel so the page can be created without arguments.
        /// </summary>
        public ServersListPage() : this(Kernel.Get<IAccountManagement>(true)) { }

        public ServersListPage(IAccountManagement serverManagement)
        {
            ShowContextActions = true;
            _serverManagement = serverManagement;
            Servers = _serverManagement.Accounts;
            // Android gets no icon image; every other platform shows servers.png.
            IconImageSource = Device.RuntimePlatform == Device.Android ? "" : "servers.png";
            // Commands are created before InitializeComponent, so any XAML binding to them sees
            // non-null values when the page loads.
            InitToolbar();
            InitializeComponent();
        }

        /// <summary>
        /// Opens the login page for the account whose Id matches case-insensitively, e.g. "ABC"
        /// finds an account with Id "abc"; an empty id or no match does nothing.
        /// </summary>
        public async Task HandleExtraData(string serverIdToOpen)
        {
            if (string.IsNullOrEmpty(serverIdToOpen))
            {
                return;
            }
            TaldaTec account = Servers.FirstOrDefault(x => string.Equals(x.Id, serverIdToOpen, StringComparison.CurrentCultureIgnoreCase));
            if (account == null)
            {
                return;
            }
            var page = new ServerLoginPage(account);
            await Navigation.PushAsync(page);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing in OnDisappearing keeps exactly one handler
            // attached while visible; the property change below picks up edits made while the page
            // was hidden.
            if (_serverManagement?.Accounts != null)
            {
                _serverManagement.Accounts.CollectionChanged += Accounts_CollectionChanged;
            }
            OnPropertyChanged(nameof(Servers));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_serverManagement?.Accounts != null)
            {
                _serverManagement.Accounts.CollectionChanged -= Accounts_CollectionChanged;
            }
        }

        /// <summary>
        /// Any add, remove or reset only re-raises Servers; no item-level update is sent.
        /// </summary>
        private void Accounts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Servers));
        }

        private void InitToolbar()
        {
            AddServerCommand = new Command(AddServer_Execute);
            ScanServerCommand = new Command(ScanServerCommand_Execute);
            if (AppConfiguration.Restrictions.CanAddAccounts)
            {
                ToolbarItems.Add(new ToolbarItem { Command = ScanServerCommand, Text = Resource.ButtonQRCodes }
                    .SetOnAppTheme(MenuItem.IconImageSourceProperty, "qrscanner.png", "qrscanner_dark.png"));

                ToolbarItems.Add(new ToolbarItem {
                    AutomationId = "ToolbarItem_AddServer",
                    Command = AddServerCommand,
                    Text = Resource.ButtonAddServer
                }.SetOnAppTheme(MenuItem.IconImageSourceProperty, "plus.png", "plus_dark.png"));
            }
        }

        /// <summary>
        /// Being async void, nothing awaits this handler, so every exception must be caught and
        /// shown here.
        /// </summary>
        private async void ScanServerCommand_Execute(object obj)
        {
            try
            {
                if (!AppConfiguration.Restrictions.CanAddAccounts)
                {
                    throw new Exception(Resource.ExceptionAccountAddRestricted);
                }
                if (statusView.IsLoading)
                {
                    return;
                }
                bool allowedToScan = await QRScannerPage.CheckScanAllowed();
                if (!allowedToScan)
                {
                    return;
                }

                // The scanner's Result is later passed unchanged to TryRegisterAccount in
                // Page_Scanned.
                QRScannerPage qrscanner = new QRScannerPage() {ExpectedResult = QRScannerPage.QRExpectedResults.Custom};
                qrscanner.Scanned += Page_Scanned;
                await Navigation.PushAsync(qrscanner, true);
            } catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        private async void Page_Scanned(object sender, string e)
        {
            try
            {
                if (!(sender is QRScannerPage page))
                {
                    return;
                }
                // Unsubscribing first means further Scanned events from this scanner are ignored,
                // so one scan registers at most once.
                page.Scanned -= Page_Scanned;
                statusView.IsLoading = true;
                statusView.Info = Resource.LabelConnecting;
                statusView.DisplayInfo = true;
                // Resolves the manager from Kernel rather than using the field.
                IAccountManagement serverManagement = Kernel.Get<IAccountManagement>(true);
                bool success = await serverManagement.TryRegisterAccount(page.Result);
                if (!success)
                {
                    Messager.Error(Resource.ExceptionWrongAccountQR);
                }
            } catch (Exception ex)
            {
                Messager.Error(ex);
            } finally
            {
                // Runs on success, failure or exception, clearing IsLoading so both add paths work
                // again.
                statusView.IsLoading = false;
                statusView.Info = null;
                statusView.DisplayInfo = false;
            }
        }


        private async void AddServer_Execute(object serverModel)
        {
            try
            {
                if (!AppConfiguration.Restrictions.CanAddAccounts)
                {
                    throw new Exception(Resource.ExceptionAccountAddRestricted);
                }
                if (statusView.IsLoading)
                {
                    return;
                }
                TaldaTec account = serverModel as TaldaTec;
                // Only a passed TaldaTec is checked for duplicates; a null or non-account
                // argument falls through and opens an empty login page.
                if (serverModel is TaldaTec && _serverManagement.GetAccountById(account.Id) != null)
                {
                    throw new Exception(Resource.ExceptionServerExists);
                }
                // The duplicate check runs first; then with four or more accounts an error is
                // shown, while with three the login page still opens.
                if (_serverManagement.Accounts.Count >= 4)
                {
                    Messager.Error(Resource.ExceptionMaxAccountsNumber);
                    return;
                }
                var page = new ServerLoginPage(account);
                await Navigation.PushAsync(page);
            } catch (Exception e)
            {
                // Only the message is shown as a toast, unlike the scan path, which passes the
                // exception to Messager.Error.
                Messager.Toast(e.Message);
            }
        }
    }
}
