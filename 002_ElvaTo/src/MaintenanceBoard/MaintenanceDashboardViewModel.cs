/*
 * Drives a per-account maintenance dashboard: it embeds an alarm list and a trend plot, shows
 * connection status text derived from the account state and the last health error, and opens
 * browsing, watch list, log, alarm and trend pages. InitializeAsync stores the navigation that
 * every command and tile later pushes onto. OnAppearing re-runs it and subscribes to server health
 * events, and OnDisappearing unsubscribes. Health events for this account refresh the three cached
 * status values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo.Interfaces;
using ElvaTo.Resources;
using Net.Shared;
using Net.Shared.Helpers;
using Xamarin.Forms;
using ElvaTo.WatchList.ViewModel;
using ElvaTo.WatchList.Dependencies;
using ElvaTo.WatchList.Page;
using System.Collections.ObjectModel;
using ElvaTo.Models;
using Net.Shared.Property;
using ElvaTo.Trend.Page;
using ElvaTo.Trend;
using ElvaTo.Core.EventArg;
using ElvaTo.Accounts.EditAccount;
using ElvaTo.Logging.Page;
using ElvaTo.Helpers;
using ElvaTo.Alarming.List.Dependencies;
using ElvaTo.Alarming.List.ViewModel;
using ElvaTo.Alarming.List.View;
using ElvaTo.Browsing.ViewModel;
using ElvaTo.Browsing.Dependencies;
using ElvaTo.Browsing.Page;
using ElvaTo.Trend.Models;
using System.Windows.Input;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.MaintenanceBoard
{ 
    public class MaintenanceDashboardViewModel : IDisposable, IDisappearable
    {
        /// <summary>
        /// Is set only between OnAppearing and OnDisappearing, so health events are handled only
        /// while the dashboard is visible.
        /// </summary>
        private IServerHealthManager _healthManager;
        /// <summary>
        /// Holds the last non-empty health status for this account. Null makes ConnectionState fall
        /// back to the server-not-accessible text.
        /// </summary>
        private string _connectionError;
        /// <summary>
        /// Is assigned by InitializeAsync; every open method and the connect command push onto it.
        /// </summary>
        private INavigation _navigation;
        private TaldaTec _account;

        public AlarmListViewModel AlarmListViewModel { get; set; }
        public TrendPlotModel TrendModel { get; set; }
        public ValueProperty<string> Header { get; set; }
        public Cached<bool> Connected { get; set; }
        public ValueProperty<bool> IsLoading { get; set; }
        public Cached<string> ConnectionState { get; set; }
        public Cached<string> ConnectLabel { get; set; }
        public ICommand ConnectCommand { get; set; }
        public ICommand OpenAlarmsCommand { get; set; }
        public ICommand OpenTrendCommand { get; set; }
        public ICommand OpenBrowsingCommand { get; set; }
        public ObservableCollection<MaintenanceDashboardTileViewModel> ItemCollection { get; set; }
        public ValueProperty<bool> AnyTrends { get; set; }

        public MaintenanceDashboardViewModel(TaldaTec account)
        {
            // Uses the account's alarm filter. OpenAlarms shows this same instance, and Dispose
            // releases it.
            AlarmListViewModel = new AlarmListViewModel(new AlarmListProvider(account, account.AlarmFilter));
            TrendModel = new TrendPlotModel(true);
            TrendModel.OnUnknownVariable += TrendModel_OnUnknownVariable;
            AnyTrends = new ValueProperty<bool>(false);

            this._account = account;

            // These Cached values are recomputed only on UpdateCache. A Disabled account gives the
            // not-connected label and the Connect button. Any other state gives the reconnecting
            // text with the stored error and the check-status button. Connected is true only for
            // Working.
            Connected = new Cached<bool>(() => _account.State == AuthenticationState.Working);
            IsLoading = new ValueProperty<bool>(false);
            ConnectionState = new Cached<string>(() =>
            {
                return _account.State == AuthenticationState.Disabled
                    ? AppResources.LabelNotConnected
                    : $"{string.Format(AppResources.LabelConnectionIssueReconnecting, _connectionError ?? AppResources.LabelServerNotAccessible)}";
            });
            ConnectLabel = new Cached<string>(() => _account.State == AuthenticationState.Disabled ? AppResources.ButtonConnect : AppResources.ButtonCheckStatus);
            Header = new ValueProperty<string>(account.Alias);
            ItemCollection = new ObservableCollection<MaintenanceDashboardTileViewModel>();

            // Tiles appear in the order Browsing, Watch list, Log viewer, and each runs its
            // matching open method.
            ItemCollection.Add(new MaintenanceDashboardTileViewModel(AppResources.TitleBrowsing, "Variable_Branch_NoFill.png", async () => await OpenBrowsing()));
            ItemCollection.Add(new MaintenanceDashboardTileViewModel(AppResources.TitleWatchList, "Favorite1.png", async () => await OpenWatchlist()));
            ItemCollection.Add(new MaintenanceDashboardTileViewModel(AppResources.TitleLogViewer, "DashLogs.png", async () => await OpenLogs()));

            ConnectCommand = new Command(async () => await _navigation.PushAsync(new ServerLoginPage(_account)));
            OpenAlarmsCommand = new Command(async () => await OpenAlarms());
            OpenTrendCommand = new Command(async () => await OpenTrend());
            OpenBrowsingCommand = new Command(async () => await OpenBrowsing());
        }

        /// <summary>
        /// Asks whether to remove the unknown variable from this account's stored trends, then
        /// recomputes AnyTrends from the model's variables whichever answer is given. Errors are
        /// shown as a toast.
        /// </summary>
        private async void TrendModel_OnUnknownVariable(object sender, TrendVariable e)
        {
            try
            {
                var result = await Messager.Question(string.Format(AppResources.QuestionDeleteFromTrendFavorite, e.VariableName));
                if (result)
                {
                    var storedTrends = Kernel.Get<ITrendStorage>(true);
                    await storedTrends.Remove(_account.Id, e.VariableName);
                }

                AnyTrends.Value = TrendModel?.Variables?.Any() ?? false;
            }
            catch (Exception ex)
            {
                Messager.Toast(ex);
            }
        }

        /// <summary>
        /// IsLoading stays true for the whole call. Status caches are refreshed before loading and
        /// again in finally, so they reflect the account state even when a step throws. The trend
        /// model is initialized only when storage holds at least one variable; a null list counts
        /// as none.
        /// </summary>
        public async Task InitializeAsync(INavigation navigation)
        {
            try
            {
                IsLoading.Value = true;

                Connected.UpdateCache();
                ConnectionState.UpdateCache();
                ConnectLabel.UpdateCache();

                _navigation = navigation;
                await AlarmListViewModel.InitializeAsync(_navigation);

                var storedTrends = Kernel.Get<ITrendStorage>(true);
                var variables = await storedTrends.Get(_account.Id);
                AnyTrends.Value = variables?.Any() ?? false;
                if (AnyTrends.Value)
                {
                    TrendModel.Initialize(_account, variables.Select(x => x.Name));
                }
            }
            catch (Exception e)
            {
                Messager.Toast(e);
            }
            finally
            {
                Connected.UpdateCache();
                ConnectionState.UpdateCache();
                ConnectLabel.UpdateCache();
                    
                IsLoading.Value = false;
            }
        }

        /// <summary>
        /// The page is pushed before InitializeAsync, so it appears first and then loads.
        /// </summary>
        private async Task OpenBrowsing()
        {
            var viewModel = new BrowsingListViewModel(new List<string>(), new List<string>(),new BrowsingProvider(_account));
            var page = new BrowsingTabbedPage(_account, viewModel);
            await _navigation.PushAsync(page);
            await page.InitializeAsync();
        }

        private async Task OpenWatchlist()
        {
            var viewModel = new WatchListViewModel(new BookmarksProvider(_account));
            var wlcVM = new WatchListCollectionViewModel(viewModel);

            await _navigation.PushAsync(new WatchListPage(wlcVM));
            await wlcVM.InitializeAsync(_navigation);
        }

        private async Task OpenAlarms()
        {
            try
            {
                await _navigation.PushAsync(new AlarmListPage(AlarmListViewModel));
            }
            catch (Exception e)
            {
                Messager.Error(e);
            }
        }

        private async Task OpenLogs()
        {
            try
            {
                LogListPage page = new LogListPage();
                // Init runs before the push, so a failure keeps the page off the stack and shows
                // an error.
                await page.Init(_account);

                await _navigation.PushAsync(page);
            }
            catch(Exception e)
            {
                Messager.Error(e);
            }
        }

        private async Task OpenTrend()
        {
            try
            {
                // Passing false lets Kernel return null, in which case nothing opens. Each call
                // builds a fresh plot separate from the dashboard's TrendModel.
                var storedTrends = Kernel.Get<ITrendStorage>(false);
                if (storedTrends == null)
                    return;

                var variables = await storedTrends.Get(_account.Id);

                var trendPlot = new TrendPlotModel(true);
                trendPlot.Initialize(_account, variables.Select(x => x.Name));
                await _navigation.PushAsync(new TrendContentPage(trendPlot));
            }
            catch (Exception e)
            {
                Messager.Error(e);
            }
        }

        /// <summary>
        /// Reuses the navigation stored by an earlier InitializeAsync call. The null check
        /// subscribes to health events only once until OnDisappearing clears the manager.
        /// </summary>
        public async void OnAppearing()
        {
            await InitializeAsync(_navigation);

            if (_healthManager == null)
            {
                _healthManager = Kernel.Get<IServerHealthManager>(true);
                _healthManager.StatusChanged += _healthManager_StatusChanged;
            }
        }

        public void OnDisappearing()
        {
            if (_healthManager != null)
            {
                _healthManager.StatusChanged -= _healthManager_StatusChanged;
                _healthManager = null;
            }
        }

        /// <summary>
        /// Unhooks the unknown-variable handler before disposing the trend model, and disposes the
        /// shared alarm list view model.
        /// </summary>
        public void Dispose()
        {
            AlarmListViewModel?.Dispose();
            
            if (TrendModel != null)
            {
                TrendModel.OnUnknownVariable -= TrendModel_OnUnknownVariable;
                TrendModel.Dispose();
            }
        }

        /// <summary>
        /// Ignores events for other servers and events flagged as none of historical, alarming or
        /// real-time updates. An empty status clears the stored error; for example, Status "" sets
        /// it to null, so a non-disabled account shows the server-not-accessible text. Exceptions
        /// are only logged as warnings.
        /// </summary>
        private void _healthManager_StatusChanged(object sender, Core.EventArg.ServerHealthEventArgs e)
        {
            try
            {
                if (_account == null || e.Server.Id != _account.Id)
                    return;

                if (!e.IsHistoricalDataUpdate && !e.IsAlarmingUpdate && !e.IsRealTimeDataUpdate)
                    return;

                this._connectionError = string.IsNullOrEmpty(e.Status) ? null : e.Status;

                Connected.UpdateCache();
                ConnectionState.UpdateCache();
                ConnectLabel.UpdateCache();
            }
            catch (Exception x)
            {
                Messager.LogWarn("[DASHBOARD]", x);
            }
        }
    }
}
