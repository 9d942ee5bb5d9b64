/*
 * Hosts the log list screen for an account. Init(account) loads the account's log lists and shows
 * an error view when there are none. Otherwise it subscribes to the first list, using a time
 * window taken from the user's time preference. Init(subscription) builds a fresh provider and
 * content view and disposes the previous view. The change-list toolbar action repeats these steps
 * for the list the user picks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared.Annotations;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Logging.Dependencies;
using ElvaTo.Logging.Models;
using ElvaTo.Logging.View;
using ElvaTo.Models;
using Xamarin.Forms;

using ElvaTo.Resources;

namespace ElvaTo.Logging.Page
{
	public class LogListPage : RootPage
	{
		private LogListContentView _page;
		private TaldaTec _account;
		/// <summary>
		/// Set only by Init(account), and only then does the toolbar show the change-list button.
		/// </summary>
		private bool _allowSelection;

		public LogListPage() { }

		[Obsolete]
		public LogListPage(TaldaTec account) => Init(account);

		/// <summary>
		/// Rebuilds the toolbar from scratch and then appends the view's own items, so it needs
		/// _page to be set first.
		/// </summary>
		public void InitToolbar()
		{
			this.ToolbarItems.Clear();

			if (_allowSelection)
				ToolbarItems.Add(new ToolbarItem(AppResources.ButtonChange, String.Empty, ChangeList).SetOnAppTheme(
					MenuItem.IconImageSourceProperty, (ImageSource)"ActionOpenDocument.png", (ImageSource)"ActionOpenDocument_dark.png"));

			foreach (var item in _page.ToolbarItemsForView)
			{
				ToolbarItems.Add(item);
			}
		}

		public async Task Init(TaldaTec account)
		{
			_allowSelection = true;
			_account = account;

			var loglists = await ConfigurationLoader.Instance.LogConfigurationLoader.Get(_account);
			if (loglists == null || loglists.Count == 0)
			{
				AddErrorPage(AppResources.ExceptionNoLogListAvailable);
				return;
			}

			QuickTimePicker.CalculateStartAndEnd(AppConfiguration.Config.LogTimePreference, out DateTime? begin, out DateTime? end,
				out var running);
			await Init(new LogProviderSubscription(_account)
			{
				Filter = loglists.First(),
				Begin = begin.Value,
				End = end.Value,
				Running = running
			});
		}

		public async Task Init([NotNull] LogProviderSubscription subscription)
		{
			_account = subscription.Account;
			var provider = new LoggingProvider();
			// The provider's displayed properties are prepared before the view model is created,
			// because the view model starts subscribing from its constructor.
			await provider.InitDisplayedProperties(subscription);

			// The list shown before (Change list) stops polling.
			_page?.Dispose();
			_page = new LogListContentView(new ViewModel.LogListViewModel(provider, subscription));
			InitToolbar();
			Title = subscription.Filter.LogListName;
			Content = _page;
		}

		private async void ChangeList()
		{
			var loglists = await ConfigurationLoader.Instance.LogConfigurationLoader.Get(_account);
			var selection =
				await Messager.ActionSheet(AppResources.TitleLogViewer, AppResources.ButtonCancel, null,
					loglists.Select(x => x.LogListName).ToArray());
			// Cancel returns and leaves the current list running.
			if (selection == AppResources.ButtonCancel) return;

			// Matches the chosen label back to its parameters by name; if two lists share a name,
			// the first one is used.
			var parameters = loglists.FirstOrDefault(x => x.LogListName.Equals(selection));
			if (parameters == null)
			{
				Messager.Toast(AppResources.ExceptionCouldNotInitialize);
				return;
			}

			QuickTimePicker.CalculateStartAndEnd(AppConfiguration.Config.LogTimePreference, out DateTime? begin, out DateTime? end,
				out var running);
			await Init(new LogProviderSubscription(_account)
			{
				Filter = parameters,
				Begin = begin.Value,
				End = end.Value,
				Running = running
			});
		}

		private void AddErrorPage(string error)
		{
			Title = AppResources.TitleLogViewer;
			Content = new ErrorPage(error);
		}

		public override void Dispose()
		{
			_page?.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// The first back press leaves selection mode and returns true to consume the press;
		/// otherwise false lets normal back navigation go ahead.
		/// </summary>
		public override bool CancelBackButton()
		{
			var viewModel = _page?.ViewModel;
			if (viewModel?.SelectionMode.Value ?? false)
			{
				viewModel.ExitSelectionMode();
				return true;
			}

			return false;
		}
	}
}
