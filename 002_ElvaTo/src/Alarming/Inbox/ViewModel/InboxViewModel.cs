/*
 * Inbox screen state that shows alarms as InboxCellViewModel cells and manages multi-select and
 * mark-as-read. UpdateList merges a batch of alarms into Cells by removing dropped alarms,
 * skipping duplicates and inserting new cells at the top. RefreshAsync empties the cells, has the
 * reader reload from storage, and then refreshes the header. It runs when the page appears, from
 * RefreshCommand, and on an "Update" message from AlarmingStorageProvider. A handler on each
 * cell's Selected value switches the list into selection mode automatically. Each change to a
 * cell's Unread flag saves the read state through the reader and recounts the header.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared;
using Net.Shared.Helpers;
using Xamarin.Essentials;
using Net.Shared.Property;
using ElvaTo.Alarming.ViewModel;
using ElvaTo.Alarming.Inbox.Dependencies;
using Xamarin.Forms;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Interfaces;
using ElvaTo.ViewModels;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using ElvaTo.Resources;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.Alarming.Inbox.ViewModel
{
    public class InboxViewModel : AlarmListViewModelBase, IDisappearable 
    {
        #region Fields

        /// <summary>
        /// The same reader is passed to the base class, so the base and this class work against one
        /// alarm list.
        /// </summary>
        private readonly AlarmInboxReader _reader;

        #endregion

        public Command SelectCommand { get; set; }

        public Command UnSelectCommand { get; set; }

        public Command MarkAsReadCommand { get; set; }

        public Command SecondaryMenuCommand { get; set; }

        public ObservableCollection<InboxCellViewModel> Cells { get; set; }

        public Command RefreshCommand { get; set; }

        public Command SelectionModeCommand { get; set; }

        public IList<InboxCellViewModel> CellsViewModels => Cells.ToList();

        #region Constructors

        public InboxViewModel(AlarmInboxReader provider) : base(provider)
        {
            _reader = provider;

            SelectCommand = new Command(() => {
                Select(true);
            });

            UnSelectCommand = new Command(() => {
                Select(false);
            });

            Cells = new ObservableCollection<InboxCellViewModel>();

            MarkAsReadCommand = new Command(MarkSelectedAsRead);

            // change the HasItems property on any change to the collection
            HasItems = new ValueProperty<bool>(Cells.Any());
            Cells.CollectionChanged += Cells_CollectionChanged;

            RefreshCommand = new Command(async () => {
                await RefreshAsync();
            });

            SelectionModeCommand = new Command(() =>
            {
                if (SelectionMode.Value)
                {
                    ExitSelectionMode();
                }
                else
                {
                    EnterSelectionMode();
                }
            });

            SecondaryMenuCommand = new Command(SecondaryMenuCommand_Execute);

            // Any storage update reloads the inbox. Dispose removes this subscription so
            // MessagingCenter no longer calls into a disposed view model.
            MessagingCenter.Subscribe<AlarmingStorageProvider>(this, "Update", async pro =>
            {
                await RefreshAsync();
            });
        }

        private async void SecondaryMenuCommand_Execute(object obj)
        {
            try
            {
                // The chosen button's label is compared with the resource strings, so cancelling
                // or dismissing the sheet matches none of the branches.
                var result = await Messager.ActionSheet("", AppResources.ButtonCancel, null, AppResources.ButtonMarkAsRead, AppResources.ButtonSelectAll, AppResources.ButtonUnSelectAll);
                if (result == AppResources.ButtonMarkAsRead)
                {
                    MarkAsReadCommand.Execute(null);
                }
                if (result == AppResources.ButtonSelectAll)
                {
                    SelectCommand.Execute(null);
                }
                if (result == AppResources.ButtonUnSelectAll)
                {
                    UnSelectCommand.Execute(null);
                }
            }
            catch (Exception e)
            {
                Messager.Error(e);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Handlers move with the items, so a removed cell can no longer trigger selection mode and
        /// every added cell can.
        /// </summary>
        private void Cells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // change the HasItems property on any change to the collection
            HasItems.Value = Cells.Any();

            // remove old collection item event handlers
            foreach (var oldItem in e.OldItems.OfTypeOrNull<InboxCellViewModel>())
            {
                oldItem.Selected.PropertyChanged -= Selected_PropertyChanged;
            }

            // attach to new collection item event handlers
            foreach (var newItem in e.NewItems.OfTypeOrNull<InboxCellViewModel>())
            {
                newItem.Selected.PropertyChanged += Selected_PropertyChanged;
            }
        }

        /// <summary>
        /// Already in selection mode there is nothing to do. Otherwise any selected cell, for
        /// example after a long press, switches the whole list into selection mode.
        /// </summary>
        private void Selected_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // start selection mode on any selected item in normal mode 
            if (SelectionMode.Value)
                return;

            // check if an item was selected
            var anySelected = Cells.Any(c => c.Selected.Value);

            // enter selection mode if any item was selected
            if (anySelected)
                EnterSelectionMode();
        }

        #endregion

        #region Selection Mode

        public override void EnterSelectionMode()
        {
            base.EnterSelectionMode();

            foreach (var item in Cells)
            {
                // Only cells that allow selection switch their tap to toggling selection.
                item.SelectionOnTap.Value = item.SelectionEnabled; // also when user uses the big blue selection button
            }
        }

        public override void ExitSelectionMode()
        {
            foreach (var item in Cells)
            {
                // Cells are cleared before the base call. While selection mode is still on,
                // Selected_PropertyChanged returns early instead of re-entering selection mode for
                // cells that are still selected.
                item.Selected.Value = false;
                item.SelectionOnTap.Value = false; // allow storing variable details on tap if not in selection mode
            }

            base.ExitSelectionMode();
        }

        public override void Select(bool value)
        {
            // Cells with selection disabled keep their current state.
            var items = Cells.Where(x => x.SelectionEnabled);

            foreach (var item in items)
            {
                item.Selected.Value = value;
            }

            base.Select(value);
        }

        #endregion

        public override async Task<bool> InitializeAsync(INavigation navigation)
        {
            // Stored before loading because UpdateList passes Navigation to every new cell so taps
            // can push pages.
            Navigation = navigation;

            var success = await _reader.InitializeAsync();

            // The header and bindings are updated on the main thread because the reader's work may
            // finish on a background thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                HeaderViewModel.IsLoading.Value = false;
                HeaderViewModel.HasError.Value = false;

                HasItems.Value = Cells.Any();
                UpdateHeader();

                OnPropertyChanged(nameof(Cells));
            });

            return success;
        }

        public IEnumerable<InboxCellViewModel> SelectedItems => Cells.Where(x => x.Selected.Value);

        #region Methods

        public override void UpdateList(IEnumerable<Alarm> alarms, bool isSelected)
        {
            if (alarms == null)
                return;

            // Oldest first, with each cell inserted at index 0, so the newest ends on top. For
            // example, 10:00 is inserted and then 10:05 goes above it.
            foreach (var alarm in alarms.OrderBy(x => x.LocalTime))
            {
                if (alarm.RemovedFromList)
                {
                    // The match is by variable name alone, and only the first matching cell is
                    // removed.
                    var oldCell = Cells.FirstOrDefault(x => x.Identifier.Equals(alarm.VariableName));

                    if (oldCell != null)
                        Cells.Remove(oldCell);

                    continue;
                }

                // An alarm already shown with the same variable name and timestamp is skipped, so
                // repeated batches do not duplicate cells.
                if (Cells.FirstOrDefault(x => x.Identifier.Equals(alarm.VariableName) && alarm.LocalTime.Equals(x.TimeStamp.Value)) != null)
                {
                    continue;
                }

                // The first account whose Id equals the alarm's SourceId. It is null when no
                // account matches.
                var account = Kernel.Get<IAccountManagement>(true).Accounts.FirstOrDefault(x => x.Id.Equals(alarm.SourceId));

                // Initializer members are assigned in order, so EventCode, set last, replaces the
                // Value assigned above with the enum description.
                var alarmCell = new InboxCellViewModel(alarm.DisplayName, account, alarm.Unread, Navigation)
                {
                    Value = { Value = alarm.eventCode.ToString() },
                    TimeStamp = { Value = alarm.Timestamp.ToLocalTime() },
                    Identifier = alarm.VariableName,
                    UniqueId = alarm.Id,
                    SelectionOnTap = { Value = isSelected },
                    EventCode = alarm.eventCode
                };
                // Every change of Unread, whether from a tap or from MarkSelectedAsRead, saves
                // through the reader and updates the header.
                alarmCell.Unread.PropertyChanged += (a, b) => { MarkAsRead(alarmCell); };

                Cells.Insert(0, alarmCell);
            }

            HeaderViewModel.IsLoading.Value = false;
            HeaderViewModel.HasError.Value = false;

            HasItems.Value = Cells.Any();
            UpdateHeader();

            OnPropertyChanged(nameof(Cells));
            OnPropertyChanged(nameof(CellsViewModels));
        }

        public override void UpdateHeader()
        {
            // The number of unread cells selects either the zero-unread label or a text that
            // starts with that number followed by the some-unread label.
            HeaderViewModel.Information.Value = Net.Shared.Helpers.Resources.GetNumResource(Cells.Count(x => x.Unread.Value), AppResources.LabelZeroUnreadAlarms, $"{Cells.Count(x => x.Unread.Value)} {AppResources.LabelSomeUnreadAlarms}");
        }

        public async void MarkAsRead(InboxCellViewModel model)
        {
            await _reader?.Read(model.UniqueId);
            // Runs only after the storage call completes, so the recount follows the saved state.
            UpdateHeader();
        }

        public void MarkSelectedAsRead()
        {
            foreach (var item in SelectedItems)
            {
                // Each change triggers that cell's Unread handler, which calls MarkAsRead once per
                // cell.
                item.Unread.Value = false;
            }
            // Afterwards every selectable cell is deselected.
            UnSelectCommand.Execute(null);
        }

        public async Task<bool> RefreshAsync()
        {
            try
            {
                // Clearing is queued on the main thread before the reader starts, so it runs
                // before the cells of the alarms the reader then publishes are added.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Cells are removed one at a time instead of with Clear. Each removal then
                    // lists the removed cell in OldItems, so Cells_CollectionChanged detaches its
                    // Selected handler. A Clear would raise a Reset without OldItems.
                    while (Cells.Any())
                        Cells.RemoveAt(0);

                    OnPropertyChanged(nameof(Cells));

                    HeaderViewModel.IsLoading.Value = true;
                    HeaderViewModel.HasError.Value = false;
                    HeaderViewModel.Information.Value = AppResources.LabelLoading;

                });

                // The reader's result is ignored, so this method returns true unless an exception
                // is thrown.
                await _reader.RefreshAsync();

                Device.BeginInvokeOnMainThread(() =>
                {
                    HeaderViewModel.IsLoading.Value = false;
                    HeaderViewModel.HasError.Value = false;

                    HasItems.Value = Cells.Any();
                    UpdateHeader();

                    OnPropertyChanged(nameof(Cells));
                });


                return true;
            }
            catch (Exception e)
            {
                Messager.LogError("[ALARMING]", e,
                    "Unable to refresh the alarm Inbox state");
                return false;
            }
           
        }

        #endregion


        public override void Dispose()
        {
            MessagingCenter.Unsubscribe<AlarmingStorageProvider>(this, "Update");
            base.Dispose();
        }

        public async void OnAppearing()
        {
            // Reloads the inbox every time the page becomes visible.
            await RefreshAsync();
        }

        public void OnDisappearing()
        {
        }
    }
}
