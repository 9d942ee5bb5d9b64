/*
 * Builds the event filter screen for log requests and writes the user's choices back into the same
 * request parameters object. The constructor makes one selectable row for each
 * LogSupportedEventCode, pre-selected when the parameters already list that code. Each row's
 * selection is wired to keep parent and child codes in step. Open pushes the page, and when the
 * page disappears the level bounds and selected codes are copied into the parameters and
 * FilterChanged is raised.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo.CustomControls.Filter;
using ElvaTo.Helpers;
using ElvaTo.Logging.Const;
using ElvaTo.WebServices.HistoricalData.Models.Log;
using Xamarin.Forms;
using Resources = ElvaTo.Resources.AppResources;

namespace ElvaTo.Logging.Filtering
{
	public class LogFilterer
	{
		public event EventHandler<LogFiltersChangedArgs> FilterChanged;
		private LogRequestParameters _parameters;
		private SvEventFilterViewModel _viewModel;
		/// <summary>
		/// Re-entrancy guard: setting child or parent selections inside the handler would otherwise
		/// fire the handler again for each of them.
		/// </summary>
		bool changing = false;

		public LogFilterer(LogRequestParameters parameters)
		{
			var models = new ObservableCollection<SvEventViewModel>();
			var logEvents = Enum.GetNames(typeof(LogSupportedEventCode)).ToList();
			foreach (var code in logEvents)
			{
				// The names come from the same enum, so parsing should succeed, and a row is added
				// only when it does.
				if (Enum.TryParse<LogSupportedEventCode>(code, true, out var eventCode))
				{
					var localized =
						EnumDescriptionConverter.Instance.Convert(eventCode, typeof(string), "Description",
							System.Globalization.CultureInfo.CurrentCulture).ToString();
					var viewModel = new SvEventViewModel(localized,
						ElvaTo.Core.ImageConfig.LogEventImage(eventCode),
						parameters.EventCodes.Any(x => x == code),
						true, eventCode);
					// The lambda captures this row and its code, so the handler knows which event
					// changed.
					viewModel.Selected.PropertyChanged += (s, e) => Selected_PropertyChanged(viewModel, eventCode);

					models.Add(viewModel);
				}
			}

			_viewModel = new SvEventFilterViewModel(models, parameters.MinLevel, parameters.MaxLevel);
			_viewModel.AllowFiltering = true;
			_parameters = parameters;
		}

		private void Selected_PropertyChanged(SvEventViewModel viewModel, LogSupportedEventCode eventCode)
		{
			if (changing) return;

			try
			{
				changing = true;
				// A parent code pushes its selection down to its children, so unchecking a parent
				// unchecks every child listed under it.
				if (LogSupportedEventCodeHelper.EventsHierarchy.TryGetValue(eventCode, out var children))
				{
					foreach (var child in _viewModel.Events.Where(e => children.Contains((LogSupportedEventCode) e.EventCode)))
					{
						child.Selected.Value = viewModel.Selected.Value;
					}

					return;
				}

				// A child code recomputes each of its parents, which stays selected only while
				// every sibling is selected.
				if(LogSupportedEventCodeHelper.EventsHierarchy.Values.SelectMany(x => x).Contains(eventCode))
				{
					foreach (var pair in LogSupportedEventCodeHelper.EventsHierarchy.Where(p => p.Value.Contains(eventCode)))
					{
						var parent = _viewModel.Events.FirstOrDefault(e => pair.Key == (LogSupportedEventCode) e.EventCode);
						if (parent == null) continue;

						var siblings = _viewModel.Events.Where(e =>
							pair.Value.Contains((LogSupportedEventCode) e.EventCode));
						parent.Selected.Value = siblings.All(c => c.Selected.Value);
					}

					return;
				}
			}
			finally
			{
				changing = false;
			}
		}

		public async Task Open(INavigation navigation)
		{
			var page = new SvEventFilterPage(_viewModel);
			page.Disappearing += (sender, args) =>
			{
				_parameters.MinLevel = _viewModel.Minimum.Value;
				_parameters.MaxLevel = _viewModel.Maximum.Value;
				// The event codes are replaced with the codes of the rows still selected; OfType
				// keeps only LogSupportedEventCode values.
				_parameters.InitEventCodes(_viewModel.Events.Where(x => x.Selected.Value).Select(x => x.EventCode).OfType<LogSupportedEventCode>());
				FilterChanged?.Invoke(this, new LogFiltersChangedArgs(_parameters));
			};
			await navigation.PushAsync(page);
		}
	}
}
