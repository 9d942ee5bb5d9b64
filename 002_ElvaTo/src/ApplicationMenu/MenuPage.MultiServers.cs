/*
 * Shows a flyout menu beside one detail page at a time and handles navigation between the app's
 * pages. The constructor shows a loading page, builds the menu and starts a background default
 * connect that then opens the start page. The menu is rebuilt on the main thread whenever accounts
 * change, server health changes or the page appears. Menu clicks, the start page and notification
 * requests each resolve a PageActivatorAttribute on an ApplicationPages value, create the page,
 * often with a view model, and hand it to ShowPage, which replaces Detail. Extra notification data
 * is stored in a field before ShowPage, which passes it to the page and then clears it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared;
using Net.Shared.Helpers;
using Newtonsoft.Json;
using ElvaTo.Alarming.Inbox.Dependencies;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Alarming.Inbox.ViewModel;
using ElvaTo.Alarming.List.Dependencies;
using ElvaTo.Alarming.List.ViewModel;
using ElvaTo.Authentication.Dependencies;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.Core.Const;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.VariableDetails.Dependencies;
using ElvaTo.VariableDetails.ViewModel;
using ElvaTo.WatchList.Dependencies;
using ElvaTo.WatchList.Page;
using ElvaTo.WatchList.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Connectivity;

namespace ElvaTo.ApplicationMenu
{
	public class MenuPageMultiservers : FlyoutPage, IHandleBackButton
	{
		/// <summary>
		/// Not running until the first root back press on Android; each confirmation toast restarts
		/// it, and CancelBackButton compares the elapsed time against 3000 ms.
		/// </summary>
		private Stopwatch _confirmationWatch = new Stopwatch();
		private readonly MenuContentPage _menuContent;
		private readonly ApplicationPages _startPage;
		/// <summary>
		/// Set by the public OpenPage, read by ShowPage for IExtraDataReceiver pages, then cleared
		/// there.
		/// </summary>
		private string _pageExtraData;
		private IServerHealthManager _healthManager;
		private IAccountManagement _serverManagement;
		public MenuContentPage MasterPage
		{
			get
			{
				// Null if Flyout is not a MenuContentPage.
				return Flyout as MenuContentPage;
			}
		}

		public MenuPageMultiservers(string title, ApplicationPages pages, ApplicationPages startPage)
		{
			//Don't allow iOS-Swipes to prevent skip loading screen
			if (Device.RuntimePlatform == Device.iOS)
				IsGestureEnabled = false;

			// With Popover, the menu opens over the detail page instead of sitting beside it.
			FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;

			//Initialize Server-Management
			_serverManagement = Kernel.Get<IAccountManagement>();
			// The loading page stays as Detail until InitializeBackground opens a page; if it
			// opens none, the loading page remains.
			Detail = new ServerStatusLoadingPage();

			_startPage = startPage;

			//Initialize menu items
			_menuContent = new MenuContentPage(title);
			this._menuContent.PageOpenRequested += this._menuContent_PageOpenRequested;

			//Initialized MenuPage based on last active startpage
			PageHandler.SetPages(pages);
			// Builds the menu from _menuContent directly, so it does not need Flyout to be
			// assigned first.
			Initialized();
			// Runs without being awaited, so the constructor returns before the default connection
			// finishes.
			Net.Shared.Helpers.TaskExtensions.SafeRun(InitializeBackground(startPage));

			//Sets the Flyout Page Objects
			Flyout = _menuContent;

			//Close menu once menu item was clicked
			_menuContent.CloseDrawer += (a, b) =>
			{
				IsPresented = false;
			};

			//Update Menu based on onChanges
			MessagingCenter.Subscribe<ServerManagement>(this, "AccountsChanged", (management) =>
			{
				Initialized();
			});

			_healthManager = Kernel.Get<IServerHealthManager>();
			_healthManager.StatusChanged += _healthManager_StatusChanged;
		}

		/// <summary>
		/// Rebuilds the menu only when the event reports an actual change.
		/// </summary>
		void _healthManager_StatusChanged(object sender, Core.EventArg.ServerHealthEventArgs e)
		{
			if (e.Changed)
			{
				Initialized();
			}
		}

		/// <summary>
		/// Initializes the pages.
		/// </summary>
		private async void Initialized()
		{
			// Health and account events call this from other threads; the menu list is changed
			// only on the main thread, where UpdateMenus copies it.
			if (Device.IsInvokeRequired)
			{
				// Re-runs this method on the main thread; the calling thread returns at once
				// without waiting for the rebuild.
				Device.BeginInvokeOnMainThread(Initialized);
				return;
			}

			// async void, so any failure has to be caught here; it is passed to Messager.Error.
			try
			{
				//Rebuild Menu-Structure
				_menuContent.ClearMenuItems();
				// First pass shows the base menu without server items while the visibility check
				// is awaited.
				_menuContent.BuildBaseMenu();
				_menuContent.UpdateMenus();

				// Only active accounts are checked; the second pass then adds server items based
				// on the updated visibilities.
				await PageHandler.CheckVisibilities(_serverManagement.Accounts.Where(x => x.IsActive).ToList());

				//Update menu based on Page Visibilities
				_menuContent.ClearMenuItems();
				_menuContent.BuildBaseMenu();
				_menuContent.BuildServerMenuItems();
				_menuContent.UpdateMenus();
			}
			catch (Exception e)
			{
				Messager.Error(e);
			}
		}

		/// <summary>
		/// With no active account after the default connect, the Servers page opens only if the
		/// configuration allows it.
		/// </summary>
		private async Task InitializeBackground(ApplicationPages startPage)
		{
			try
			{
				//try to connect to default server
				await _serverManagement.DefaultConnect();

				//and open start page
				if (_serverManagement.Accounts.Any(q => q.IsActive))
					await OpenPage(startPage);
				else if(AppConfiguration.Config.DisplayAccountsPage)
					await OpenPage(ApplicationPages.Servers);
			}
			catch (Exception e)
			{
				Messager.Error(e);
			}
		}

		/// <summary>
		/// A sender that is an ApplicationMenuViewModel carries its own page and server, so it
		/// takes the per-item path; any other sender only supplies the enum. Errors are logged as
		/// warnings because this is async void.
		/// </summary>
		private async void _menuContent_PageOpenRequested(object sender, ApplicationPages e)
		{
			try
			{

				if (sender is ApplicationMenuViewModel)
					await OpenPage(sender as ApplicationMenuViewModel);
				else
					await OpenPage(e);
			}
			catch(Exception ex)
			{
				Messager.LogWarn("[MAINMENU]",ex);
			}
		}

		/// <summary>
		/// Pops the old detail stack and waits 500 ms before replacing Detail and closing the
		/// flyout.
		/// </summary>
		public async Task ShowPage(IRootPage root)
		{
			//pop all pages in current navigation stack
			if (Detail is SvNavigationPage oldPage)
			{
				await oldPage.PopAllPages();
				await Task.Delay(500);
			}

			IsPresented = false;
			var detail = new SvNavigationPage(root as Page);
			detail.Pushed += (object sender, NavigationEventArgs args) =>
			{
				var navPage = sender as NavigationPage;
				Messager.LogDebug("[NAVIGATION]", $"{args?.Page} pushed. Navigation stack: {navPage?.Navigation?.NavigationStack?.Count}. Modal stack: {navPage?.Navigation?.ModalStack?.Count}");
			};
			// Disposes the popped page if it is disposable, along with its DrabeLia children;
			// errors here are ignored so the pop still completes.
			detail.Popped += (object sender, NavigationEventArgs args) =>
			{
				var navPage = sender as NavigationPage;
				Messager.LogDebug("[NAVIGATION]", $"{args?.Page} popped. Navigation stack: {navPage?.Navigation?.NavigationStack?.Count}. Modal stack: {navPage?.Navigation?.ModalStack?.Count}");
				try
				{
					if (args.Page is IDisposable ivm)
						ivm.Dispose();
					var childs = args.Page.GetChildren<DrabeLia>();
					foreach (var child in childs)
						child.Dispose();
				}
				catch (Exception) { }
				
			};

			// Detail is replaced before the extra data is handed over, so the receiver is already
			// on screen.
			Detail = detail;

			//handle extra data of page
			if (root is IExtraDataReceiver receiver && !string.IsNullOrEmpty(_pageExtraData))
				await receiver.HandleExtraData(_pageExtraData);
			// Cleared on every call, so data meant for one page never reaches a later one.
			_pageExtraData = null;
		}

		private async Task OpenPage(ApplicationPages startPage)
		{
			try
			{
				// Returns without navigating when the enum value has no activator attribute.
				var act = AttributeHelper.GetEnumAttribute<PageActivatorAttribute>(typeof(ApplicationPages), startPage);
				if (act == null)
					return;

				if (startPage == ApplicationPages.AlarmingInbox)
				{
					var reader = new AlarmInboxReader();
					var viewModel = new InboxViewModel(reader);
					// For the inbox the page gets a view model; Detail.Navigation below is then
					// the new page's navigation, because ShowPage has already replaced Detail.
					await ShowPage(Activator.CreateInstance(act.PageType, viewModel) as IRootPage);
					_menuContent?.SelectMenu(startPage);
					await viewModel.InitializeAsync(Detail.Navigation);
				}
				else
				{
					// Every other page needs a parameterless constructor on its activator type.
					var page = Activator.CreateInstance(act.PageType) as IRootPage;
					await ShowPage(page);
					_menuContent?.SelectMenu(startPage);
				}
			}
			catch (Exception ex)
			{
				Messager.LogWarn("[MAINMENU]", ex);
			}
		}

		private async Task OpenPage(ApplicationMenuViewModel selected)
		{
			Messager.LogDebug("[NAVIGATION]", $"{selected.Title.Value} clicked");

			//Activate Page
			var page = selected.AppPage;
			var act = AttributeHelper.GetEnumAttribute<PageActivatorAttribute>(typeof(ApplicationPages), page);
			if (act == null)
				return;
			// Only the final branch checks this account for null; the earlier branches pass it as
			// it is.
			var account = selected.GetServer();
			Messager.LogTrace("[NAVIGATION]", $"{act.PageType} request. {DateTime.Now}");
			// The specific pages are tested before the MultiServerSupport and SettingsItem flags,
			// so they always get their view models even when those flags are set.
			if (selected.AppPage == ApplicationPages.Dashboard)
			{
				var vm = new MaintenanceBoard.MaintenanceDashboardViewModel(account);
				await ShowPage(Activator.CreateInstance(act.PageType, vm) as IRootPage);
				await vm.InitializeAsync(Detail.Navigation);

			} else if (selected.AppPage == ApplicationPages.Messages)
			{
				// A multiserver menu item whose activator supports multiserver connection gets a
				// parameterless page; otherwise the page receives the full account list, not only
				// active accounts.
				await ShowPage((selected.MenuType == MenuItemType.MultiserverApplicationPage && act.MultiServerConnection)
					? Activator.CreateInstance(act.PageType) as IRootPage
					: Activator.CreateInstance(act.PageType, _serverManagement.Accounts) as IRootPage);
				Messager.LogTrace("[NAVIGATION]", $"{act.PageType} loaded. {DateTime.Now}");
			}
			else if (selected.AppPage == ApplicationPages.WebMain)
			{
				await ShowPage((selected.MenuType == MenuItemType.MultiserverApplicationPage && act.MultiServerConnection)
					? Activator.CreateInstance(act.PageType) as IRootPage
					: Activator.CreateInstance(act.PageType, _serverManagement.Accounts) as IRootPage);
				Messager.LogTrace("[NAVIGATION]", $"{act.PageType} loaded. {DateTime.Now}");
			}
			else if (page == ApplicationPages.WatchList)
			{
				var repo = new WatchListViewModel(new BookmarksProvider(account));
				var viewModel = new WatchListCollectionViewModel(repo);

				await ShowPage(Activator.CreateInstance(act.PageType, viewModel) as IRootPage);
				await viewModel.InitializeAsync(Detail.Navigation);

			}
			else if (page == ApplicationPages.MultiServerWatchList)
			{
				// Creates one watch list per active account; ToList creates them once, instead of
				// rerunning the deferred Select each time the list is read.
				var repo = _serverManagement.Accounts.Where(x => x.IsActive).Select(x => new WatchListViewModel(new BookmarksProvider(x)));
				var viewModel = new WatchListCollectionViewModel(repo.ToList());

				await ShowPage(Activator.CreateInstance(act.PageType, viewModel) as IRootPage);
				await viewModel.InitializeAsync(Detail.Navigation);
			}
			else if (selected.AppPage == ApplicationPages.AlarmingInbox)
			{
				var reader = new AlarmInboxReader();
				var viewModel = new InboxViewModel(reader);

				await ShowPage(Activator.CreateInstance(act.PageType, viewModel) as IRootPage);
				await viewModel.InitializeAsync(Detail.Navigation);
			}
			else if (selected.AppPage == ApplicationPages.Alarming)
			{
				var provider = new AlarmListProvider(account, account.AlarmFilter);
				var viewModel = new AlarmListViewModel(provider);
				await ShowPage(Activator.CreateInstance(act.PageType, viewModel) as IRootPage);
				await viewModel.InitializeAsync(Detail.Navigation);
			}
			else if (selected.AppPage == ApplicationPages.Web)
			{
				// The web page receives only the account's host name.
				await ShowPage(Activator.CreateInstance(act.PageType, account.Hostname) as IRootPage);
			}
			else if (act.MultiServerSupport || act.SettingsItem)
			{
				// Pages flagged as multi-server or settings pages need no account.
				var serverPage = Activator.CreateInstance(act.PageType) as IRootPage;
				await ShowPage(serverPage);
				Messager.LogTrace("[NAVIGATION]", $"{act.PageType} loaded. {DateTime.Now}");
			}
			else
			{
				if (account == null)
				{
					Messager.Toast("No server.");
					return;
				}

				// Both branches create the page with the account; only the second writes a trace
				// entry.
				if (selected.AppPage == ApplicationPages.Garlatia || selected.AppPage == ApplicationPages.GarlatiaSettings)
				{
					var serverPage = Activator.CreateInstance(act.PageType, account) as IRootPage;
					await ShowPage(serverPage);
				}
				else
				{
					var serverPage = Activator.CreateInstance(act.PageType, account) as IRootPage;
					await ShowPage(serverPage);
					Messager.LogTrace("[NAVIGATION]", $"{act.PageType} loaded. {DateTime.Now}");
				}
			}

		}

		public async Task OpenStartPage(string data, string serverId = null)
		{
			// Opens the start page that was given to the constructor, together with notification
			// data.
			await OpenPage(_startPage, data, serverId);
		}

		/// <summary>
		/// Opens the page where the notification is configure to open..
		/// </summary>
		/// <param name="page">Page.</param>
		/// <param name="data">Data.</param>
		public async Task OpenPage(ApplicationPages page, string data, string serverId = null)
		{
			// Stored first, so whichever branch calls ShowPage hands the data to a receiving page.
			_pageExtraData = data;

			var act = AttributeHelper.GetEnumAttribute<PageActivatorAttribute>(typeof(ApplicationPages), page);
			if (act == null)
				return;

			try
			{
				// Each branch that shows its page returns here; any other case reaches the generic
				// fallback at the end.
				if (page == ApplicationPages.WatchList)
				{
					var repo = new WatchListViewModel(new BookmarksProvider(_serverManagement?.GetAccountById(serverId)));
					var viewModel = new WatchListCollectionViewModel(repo);

					await ShowPage(Activator.CreateInstance(act.PageType, viewModel) as IRootPage);
					await viewModel.InitializeAsync(Detail.Navigation);
					_menuContent?.SelectMenu(page);
					return;
				}
				else if (page == ApplicationPages.MultiServerWatchList)
				{
					var repo = _serverManagement.Accounts.Where(x => x.IsActive).Select(x => new WatchListViewModel(new BookmarksProvider(x)));
					var viewModel = new WatchListCollectionViewModel(repo.ToList());

					// Creates WatchListPage directly rather than the activator's page type.
					await ShowPage(new WatchListPage(viewModel));
					await viewModel.InitializeAsync(Detail.Navigation);
					_menuContent?.SelectMenu(page);
					viewModel = null;
					return;
				}
				else if ((page == ApplicationPages.Messages || page == ApplicationPages.WebMain)
					&& _serverManagement?.GetAccountById(serverId) == null)
				{
					page = ApplicationPages.Accounts;
				}
				else if (page == ApplicationPages.AlarmingInbox)
				{
					// The inbox clears all alarm notifications; the alarm list below clears only
					// those of its server.
					DependencyService.Get<IAlarmNotificationClient>().ClearNotifications();
					var reader = new AlarmInboxReader();
					var viewModel = new InboxViewModel(reader);

					await ShowPage(Activator.CreateInstance(act.PageType, viewModel) as IRootPage);
					_menuContent?.SelectMenu(page);
					await viewModel.InitializeAsync(Detail.Navigation);
					return;
				}
				else if (page == ApplicationPages.Alarming)
				{
					// data is expected as "serverId|item". For example, "A|42" selects account
					// "A". Splitting a non-null string always gives at least one element, so
					// serverId is used only when data is null.
					var serverForDatasource = data?.Split('|')?.ElementAtOrDefault(0) ?? serverId;
					var accountForDatasource = _serverManagement?.GetAccountById(serverForDatasource);
					if(accountForDatasource == null) // Unlikely but prevent a crash if we didn't find the server for Id
					{
						page = ApplicationPages.Accounts;
					}
					else
					{
						DependencyService.Get<IAlarmNotificationClient>().ClearNotifications(serverForDatasource);
						var provider = new AlarmListProvider(accountForDatasource, accountForDatasource.AlarmFilter);
						var viewModel = new AlarmListViewModel(provider);
						await ShowPage(Activator.CreateInstance(act.PageType, viewModel) as IRootPage);
						await viewModel.InitializeAsync(Detail.Navigation);
						_menuContent?.SelectMenu(page);
						return;
					}
				}
				else if (page == ApplicationPages.VariableDetails)
				{
					// The thrown exception is caught below and reported as "Failed to open.".
					if (data == null)
						throw new Exception("Endpoint is not defined");

					var clickedData = data?.Split('|');
					var accountId = clickedData?.ElementAtOrDefault(0) ?? serverId;

					var accountForDatasource = _serverManagement?.GetAccountById(accountId);
					if (accountForDatasource == null) // Unlikely but prevent a crash if we didn't find the server for Id
					{
						page = ApplicationPages.Accounts;
					}
					else
					{
						// For data "A|42" the alarm id is "42"; data without '|' makes this index
						// throw, and the catch below reports it.
						var alarmId = clickedData[1];
						DependencyService.Get<IAlarmNotificationClient>().ClearNotifications(accountId);
						var provider = new VariableDetailsProvider(accountForDatasource, alarmId, VariableTypes.Alarm);
						var viewModel = new VariableViewModel(provider);

						await ShowPage(Activator.CreateInstance(act.PageType, viewModel) as IRootPage);
						_menuContent?.SelectMenu(page);
						await viewModel.InitializeAsync(Detail.Navigation);
						return;
					}
				}

				// Handles every page not returned above, including the Accounts redirects, but
				// only if PageHandler supports it; the enum-only OpenPage then creates the page.
				if (PageHandler.IsPageSupported(page))
				{
					_pageExtraData = data;
					await OpenPage(page);
				}
			}

			catch (Exception ex)
			{
				Messager.Error(new Exception("Failed to open.", ex));
			}
		}

		/// <summary>
		/// Raises the appearing event.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Attached on appearing and removed on disappearing, so account updates only rebuild
			// the menu while this page is shown.
			_serverManagement.AccountsUpdated += Initialized;
			Initialized();
		}

		/// <summary>
		/// Raises the disappearing event.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			_serverManagement.AccountsUpdated -= Initialized;
		}

		protected override bool OnBackButtonPressed()
		{
			// True means the press was consumed here; otherwise the base class handles it.
			return CancelBackButton() || base.OnBackButtonPressed();
		}

		/// <summary>
		/// Handling hardware backbutton
		/// on double click closes the app
		/// </summary>
		/// <returns></returns>
		public virtual bool CancelBackButton()
		{
			// When pages are stacked in the detail, the current page decides if it implements
			// IHandleBackButton; otherwise false lets the base class pop it.
			if (Detail is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1)
			{
				if (nav.CurrentPage is IHandleBackButton back)
				{
					return back.CancelBackButton();
				}
				return false;
			}

			if (Device.RuntimePlatform == Device.Android)
			{
				try
				{
					//controll if event too often pressed
					if (_confirmationWatch.IsRunning && _confirmationWatch.ElapsedMilliseconds < 3000)
						return false;
					//popup for confirmation
					var toast = DependencyService.Get<IToastService>();
					// Falls back to Messager.Toast when no IToastService is registered.
					if (toast == null)
						Messager.Toast(AppResources.LabelClickBackAgainToExit);
					else
						toast.ShortToast(AppResources.LabelClickBackAgainToExit);
					_confirmationWatch.Restart();
					return true;
				}
				catch (Exception ex)
				{
					// After an error the method falls through and returns false.
					Messager.LogError("[MAINMENU]", ex.Message);
				}
			}

			// Reached on root presses on non-Android platforms and after a caught error.
			return false;
		}
	}
}
