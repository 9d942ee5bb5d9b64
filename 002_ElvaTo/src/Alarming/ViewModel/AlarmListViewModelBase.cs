/*
 * Base view model for alarm lists that wraps an IAlarmReader. The header takes the reader's
 * loading flag and status, and reader errors set the header's error state. Alarm updates are sent
 * to the main thread and handed to UpdateList, which does nothing here. Each newly added cell gets
 * ShowContextActions copied to it. Dispose detaches from the reader, then disposes it.
 */
using ElvaTo.ViewModels.Lists;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Net.Shared.Property;
using Net.Shared.Helpers;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using ElvaTo.Alarming.Interfaces;
using ElvaTo.Alarming.List.ViewModel;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace ElvaTo.Alarming.ViewModel
{
	public partial class AlarmListViewModelBase : ListViewBaseViewModel<AlarmListCellViewModel>, IAlarmListViewModel
	{
		internal IAlarmReader _baseProvider;

		public ValueProperty<Boolean> HasItems { get; set; }

		public AlarmListViewModelBase(IAlarmReader provider)
		{
			HeaderViewModel.IsLoading = provider.IsLoading;
			HeaderViewModel.Information = provider.Status;
			_baseProvider = provider;
			_baseProvider.AlarmsUpdated += _baseProvider_AlarmsUpdated;
			// Non-empty error text turns on HasError and shows the text; null or empty clears
			// both. HasItems is re-announced in either case.
			_baseProvider.Error.PropertyChanged += (sender, args) =>
			{
				if (!String.IsNullOrEmpty(_baseProvider.Error.Value))
				{
					HeaderViewModel.HasError.Value = true;
					HeaderViewModel.Information.Value = _baseProvider.Error.Value;
				}
				else
				{
					HeaderViewModel.HasError.Value = false;
					HeaderViewModel.Information.Value = string.Empty;
				}
				OnPropertyChanged(nameof(HasItems));
			};
		}

		void _baseProvider_AlarmsUpdated(object sender, List<Alarm> e)
		{
			// The event may fire off the UI thread, so the bound list is rebuilt on the main
			// thread. It reads the reader's current Alarms and ignores the event's list.
			Device.BeginInvokeOnMainThread(new Action(() =>
			{
				UpdateList(_baseProvider.Alarms, SelectionMode.Value);
			}));
		}

		protected override void OnCellsViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.OnCellsViewModels_CollectionChanged(sender, e);
            UpdateHeader();
            // Only newly added cells get the current ShowContextActions value.
            foreach (var item in e.NewItems.OfTypeOrNull<AlarmListCellViewModel>())
            {
                item.ShowContextActions.Value = ShowContextActions;
            }
        }

        public virtual void UpdateList(IEnumerable<Alarm> alarms, Boolean isSelected)
        {
        }

        /// <summary>
        /// Keeps the navigation used to open pages and initializes the provider.
        /// </summary>
        public virtual Task<bool> InitializeAsync(INavigation navigation)
        {
            Navigation = navigation;
            // The caller gets the reader's own initialization result.
            return _baseProvider.InitializeAsync();
        }

        /// <summary>
        /// Does nothing here; derived screens set the header text.
        /// </summary>
        public virtual void UpdateHeader()
        {
        }

        public override void Dispose()
		{
			if (_baseProvider != null)
			{
				// Unsubscribing before disposal stops the reader from calling back into this
				// disposed view model.
				_baseProvider.AlarmsUpdated -= _baseProvider_AlarmsUpdated;
			}
			_baseProvider?.Dispose();
		}

		public string Title { get; set; }
	}
}
