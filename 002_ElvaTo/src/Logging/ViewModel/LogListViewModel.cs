/*
 * Drives the log list: it subscribes to a logging provider, turns the log values it receives into
 * cell view models and keeps the header text current. The constructor hooks the provider events
 * and starts Init, which registers the subscription and starts polling. Changing the time window
 * or the filter passes the filter to the configuration loader, clears the cells and gives the
 * updated subscription back to the provider. Dispose unhooks the events, removes the subscriptions
 * and disposes the provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared.Annotations;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Logging.Const;
using ElvaTo.Logging.Dependencies;
using ElvaTo.Logging.Interfaces;
using ElvaTo.Logging.Models;
using ElvaTo.ViewModels.Lists;
using ElvaTo.WebServices.HistoricalData.Models.Log;
using Xamarin.Forms;
using SvLogs = ElvaTo.WebServices.HistoricalData.Models.Log;


namespace ElvaTo.Logging.ViewModel
{
	using Resources = ElvaTo.Resources.AppResources;
	public class LogListViewModel : ListViewBaseViewModel<LogListCellViewModel>
	{
		public ValueProperty<string> Error { get; set; }
		private readonly ILoggingProvider _provider;
		public LogProviderSubscription Subscription;
		public string AdditionalHeaderText;
		private readonly ILogListViewModelFactory _viewModelFactory;

		public LogListViewModel([NotNull] ILoggingProvider provider, [NotNull] LogProviderSubscription subscription)
		{
			Subscription = subscription;
			_provider = provider;
			_viewModelFactory = new LogListViewModelFactory();
			// List settings for the base class: a limit of 100 cells and reverse ordering by each
			// cell's timestamp.
			MaxCellsCount = 100;

			InverseOrder = true;
			OrderingFn = x => (x).TimeStamp?.Value;

			Error = new ValueProperty<string>();
			HeaderViewModel.Information.Value = Resources.LabelSubscribingToLogs;

			_provider.ValuesReceived += _provider_LogsReceived;
			_provider.LogError += _provider_LogError;

			Net.Shared.Helpers.TaskExtensions.SafeRun(Init());
		}

		/// <summary>
		/// Overridden with an empty body, so a call to enter selection mode does nothing here.
		/// </summary>
		public override void EnterSelectionMode() { }

		private void _provider_LogError(object sender, LogProvidererError e)
		{
			HeaderViewModel.IsLoading.Value = false;
			HeaderViewModel.HasError.Value = true;
			HeaderViewModel.Information.Value = e.Error;
		}

		public async Task Init()
		{
			// The header is set through the main thread because Init may run off the UI thread.
			Device.BeginInvokeOnMainThread(() => { HeaderViewModel.Information.Value = Resources.LabelWaitingForData; });
			await _provider.AddSubscription(Subscription);
			_provider.StartPolling();
		}

		protected override void OnCellsViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			base.OnCellsViewModels_CollectionChanged(sender, e);
			// The cell count picks the zero or the some-events label; any additional header text
			// is appended in parentheses.
			HeaderViewModel.Information.Value =
				Net.Shared.Helpers.Resources.GetNumResource(CellsViewModels.Count, Resources.LabelZeroLogEvents, Resources.LabelSomeLogEvents);
			if (!string.IsNullOrWhiteSpace(AdditionalHeaderText))
				HeaderViewModel.Information.Value += $" ({AdditionalHeaderText})";
		}

		/// <summary>
		/// A log matches an existing cell when its timestamp converted to local time, its event
		/// code and its variable name are all equal.
		/// </summary>
		private bool ItemExists(SvLogs.LogValue log) => CellsViewModels.Any(x =>
			x.TimeStamp.Value == log.Timestamp.ToLocalTime() && x.EventCode == log.EventCode &&
			x.Identifier == log.VariableName);

		private void _provider_LogsReceived(object sender, List<SvLogs.LogValue> logs)
		{
			// Logs without Properties and logs already shown are skipped, so repeated polls over
			// an overlapping window add no duplicate cells.
			AddCells(logs.Where(x => x.Properties != null && !ItemExists(x)).Select(log => _viewModelFactory.Create(log)));
			HeaderViewModel.HasError.Value = false;
			HeaderViewModel.IsLoading.Value = false;
			HeaderViewModel.Information.Value =
				Net.Shared.Helpers.Resources.GetNumResource(CellsViewModels.Count, Resources.LabelZeroLogEvents, Resources.LabelSomeLogEvents);
			if (!string.IsNullOrWhiteSpace(AdditionalHeaderText))
				HeaderViewModel.Information.Value += $" ({AdditionalHeaderText})";
		}

		public override void Dispose()
		{
			// The handlers are detached first, so no events reach this view model while the
			// provider shuts down.
			_provider.ValuesReceived -= _provider_LogsReceived;
			_provider.LogError -= _provider_LogError;
			_provider.RemoveSubscriptions().SilentRun();
			_provider.Dispose();
			base.Dispose();
		}

		public void ChangeSubscription(DateTime begin, DateTime end, bool running)
		{
			Subscription.Begin = begin;
			Subscription.End = end;
			Subscription.Running = running;
			// The filter is passed to the configuration loader for the account, then the list is
			// cleared and the provider gets the updated subscription.
			ConfigurationLoader.Instance.LogConfigurationLoader.Update(Subscription.Account, Subscription.Filter);
			PrepareChangeOfSubscription();

			_provider.ChangeSubscription(Subscription);
		}

		public void ChangeSubscriptionParameters(LogRequestParameters parameters)
		{
			Subscription.Filter = parameters;
			ConfigurationLoader.Instance.LogConfigurationLoader.Update(Subscription.Account, Subscription.Filter);
			PrepareChangeOfSubscription();
			_provider.ChangeSubscription(Subscription);
		}

		/// <summary>
		/// Queued to the main thread, where it clears the cells and shows an updating message with
		/// the loading flag set.
		/// </summary>
		private void PrepareChangeOfSubscription()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				RemoveAll();
				HeaderViewModel.IsLoading.Value = true;
				HeaderViewModel.HasError.Value = false;
				HeaderViewModel.Information.Value = Resources.LabelUpdatingSubscription;
			});
		}
	}
}
