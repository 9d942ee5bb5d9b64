/*
 * Keeps an observable list of alarm cells in step with the alarm sets the provider pushes in, and
 * runs the user's acknowledge, mask and unmask actions on the selected cells. UpdateList compares
 * each incoming set with the previous one and removes, updates or adds cells keyed by variable
 * name. Cells_CollectionChanged watches each cell's Selected flag, so selecting any cell switches
 * the page into selection mode. ChangeFilter empties both the provider and the list before new
 * filter parameters are applied. InitializeAsync has to supply the navigation object before new
 * cells or the filter page can use it.
 */
using ElvaTo.Alarming.Interfaces;
using ElvaTo.Alarming.List.Dependencies;
using ElvaTo.Alarming.List.Filter;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ElvaTo.Core;
using Net.Shared.Helpers;
using ElvaTo.Alarming.ViewModel;
using ElvaTo.Interfaces;
using ElvaTo.Alarming.List.Interfaces;

namespace ElvaTo.Alarming.List.ViewModel
{
    public class AlarmListViewModel : AlarmListViewModelBase, IDisappearable
    {
        #region Members

        /// <summary>
        /// The provider and its commander are read once in the constructor; ChangeFilter,
        /// UpdateList and the three actions all work through these two fields.
        /// </summary>
        private AlarmListProvider _provider = null;
        private IAlarmCommander _alarmCommander;

        #endregion

        #region Commands

        public Command AckCommand { get; set; }
        public Command MaskCommand { get; set; }
        public Command UnmaskCommand { get; set; }

        public Command ChangeFilterCommand { get; set; }

        public Command SelectAllCommand { get; set; }
        public Command UnSelectCommand { get; set; }
        public Command SelectionModeCommand { get; set; }
        public Command SecondaryMenuCommand { get; set; }

        #endregion

        public AlarmListViewModel(AlarmListProvider provider) : base(provider)
        {
            _provider = provider;
            _alarmCommander = provider.AlarmCommander;

            AckCommand = new Command(Ack);
            MaskCommand = new Command(Mask);
            UnmaskCommand = new Command(UnMask);

            SelectAllCommand = new Command(() => Select(true));
            UnSelectAllCommand = new Command(() => Select(false));
            // One command toggles selection mode: it leaves the mode when SelectionMode is true
            // and enters it otherwise.
            SelectionModeCommand = new Command(() => { if (SelectionMode.Value) { ExitSelectionMode(); } else { EnterSelectionMode(); } });

            SecondaryMenuCommand = new Command(SecondaryMenuCommand_Execute);

            // A new filterer is built from the provider's current filter on every run, and its
            // FilterChanged handler is attached before the page opens so that a confirmed change
            // reaches ChangeFilter. Errors inside that handler are only logged, while errors
            // opening the page are shown as a toast.
            ChangeFilterCommand = new Command(async () =>
            {
                try
                {
                    var filterer = new AlarmFilterer(_provider.Filter);

                    filterer.FilterChanged += async (object sender, EventArgs.AlarmFilterChangedArgs args) =>
                    {
                        try
                        {
                            await ChangeFilter(args.Parameters);
                        }
                        catch (Exception ex)
                        {
                            ex.Log();
                        }
                    };

                    await filterer.Open(this.Navigation);
                }
                catch (Exception ex)
                {
                    Messager.Toast(ex.Message);
                }
            });

            Cells = new ObservableCollection<AlarmListCellViewModel>();

            Cells.CollectionChanged += Cells_CollectionChanged;
            // HasItems starts from the list's state at construction, which is empty here;
            // UpdateList refreshes it after each update.
            HasItems = new Net.Shared.Property.ValueProperty<bool>(Cells.Any());
            HasItems.PropertyChanged += (object sender, PropertyChangedEventArgs args) =>
            {
                HeaderViewModel.IsLoading.Value = false;
                HasItems.Value = Cells.Any();
            };

            // Any change to the header text recomputes HasError from whether the list is empty.
            HeaderViewModel.Information.PropertyChanged += (object sender, PropertyChangedEventArgs args) =>
            {
                HeaderViewModel.HasError.Value = !Cells.Any();
            };
        }

        /// <summary>
        /// Shows an action sheet with no title. The picked label is compared with each button text
        /// and the matching command runs; Cancel or a dismissal matches none of them, so nothing
        /// happens.
        /// </summary>
        private async void SecondaryMenuCommand_Execute(object obj)
        {
            try
            {
                var result = await Messager.ActionSheet("", Resources.AppResources.ButtonCancel, null, 
                    Resources.AppResources.ButtonAck,
                    Resources.AppResources.ButtonMask,
                    Resources.AppResources.ButtonUnmask,
                    Resources.AppResources.ButtonSelectAll,
                    Resources.AppResources.ButtonUnSelectAll);

                if (result == Resources.AppResources.ButtonAck)
                {
                    AckCommand.Execute(null);
                }
                if (result == Resources.AppResources.ButtonMask)
                {
                    MaskCommand.Execute(null);
                }
                if (result == Resources.AppResources.ButtonUnmask)
                {
                    UnmaskCommand.Execute(null);
                }
                if (result == Resources.AppResources.ButtonSelectAll)
                {
                    SelectAllCommand.Execute(null);
                }
                if (result == Resources.AppResources.ButtonUnSelectAll)
                {
                    UnSelectAllCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        #region Cells

        public ObservableCollection<AlarmListCellViewModel> Cells { get; }

        /// <summary>
        /// Builds a new sorted list on each read instead of reordering Cells. With
        /// InvertedOrderAlarms set the oldest alarm comes first; otherwise the newest does.
        /// UpdateList raises a change for this property so bound views read it again.
        /// </summary>
        public IList<AlarmListCellViewModel> CellsViewModels {
            get
            {
                if (AppConfiguration.Config.InvertedOrderAlarms)
                {
                    return Cells.OrderBy(x => x.TimeStamp.Value).ToList();
                }
                else
                {
                    return Cells.OrderByDescending(x => x.TimeStamp.Value).ToList();
                }
            }
        }

        /// <summary>
        /// Hooks Selected on every cell added and unhooks it on every cell removed. Only cells that
        /// are currently in the list can then trigger selection mode.
        /// </summary>
        private void Cells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var x in e.OldItems.OfTypeOrNull<AlarmListCellViewModel>())
            {
                x.Selected.PropertyChanged -= Selected_PropertyChanged;
            }

            foreach (var x in e.NewItems.OfTypeOrNull<AlarmListCellViewModel>())
            {
                x.Selected.PropertyChanged += Selected_PropertyChanged;
            }
        }

        /// <summary>
        /// Outside selection mode, the first cell that becomes selected switches the whole list
        /// into it. Inside the mode, selection changes are ignored here.
        /// </summary>
        private void Selected_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectionMode.Value == false)
            {
                if(Cells.Any(c => c.Selected.Value))
                {
                    EnterSelectionMode();
                }
            }
        }

        public override void EnterSelectionMode()
        {
            // Only cells with SelectionEnabled become selectable by tap; the others are set to
            // false.
            foreach(var item in Cells)
            {
                item.SelectionOnTap.Value = item.SelectionEnabled;
            }

            base.EnterSelectionMode();
        }

        public override void ExitSelectionMode()
        {
            // Leaving the mode clears every cell's selection and tap-selection before the base
            // class is called.
            foreach (var item in Cells)
            {
                item.Selected.Value = false;
                item.SelectionOnTap.Value = false;
            }

            base.ExitSelectionMode();
        }

        public override void Select(bool value)
        {
            // Select all and unselect all affect only cells with SelectionEnabled.
            foreach (var item in Cells.Where(x => x.SelectionEnabled))
            {
                item.Selected.Value = value;
            }

            base.Select(value);
        }
        #endregion

        public override async Task<bool> InitializeAsync(INavigation navigation)
        {
            // Navigation is stored here because new cells created in UpdateList and the filter
            // page both receive it.
            Navigation = navigation;
            return await _provider.InitializeAsync();
        }

        public async Task ChangeFilter(AlarmRequestParameters parameters)
        {
            try
            {
                IAlarmingProvider provider = _provider;
                if (provider == null)
                {
                    return;
                }
                // The provider is cleared first. The list and header are reset on the main thread
                // because Cells is bound to the UI; that work is queued, not run inline.
                provider.Clear();
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Cells are removed one at a time so that each removal raises a Remove event
                    // with its old item, and Cells_CollectionChanged unhooks each cell's Selected
                    // handler.
                    while (Cells.Any())
                    {
                        Cells.RemoveAt(0);
                    }

                    HeaderViewModel.IsLoading.Value = true;
                    HeaderViewModel.HasError.Value = false;
                    HeaderViewModel.Information.Value = Resources.AppResources.LabelSubscribingToAlarms;
                });
                // Once Edit completes, the header moves from subscribing to waiting for data;
                // cells arrive later through UpdateList.
                await provider.Edit(parameters);
                HeaderViewModel.Information.Value = Resources.AppResources.LabelWaitingForData;

                HeaderViewModel.IsLoading.Value = false;
            }
            catch (Exception ex)
            {
                // Shows the inner exception when there is one, since that usually carries the
                // useful message.
                Messager.Toast(ex.InnerException ?? ex);
            }
        }

        /// <summary>
        /// Holds a copy of the last set passed to UpdateList, so a repeated identical set can be
        /// skipped.
        /// </summary>
        private List<Alarm> lastStateOfAlarms = new List<Alarm>();
        /// <summary>
        /// Returns at once on null, or when the set equals the previous one element by element
        /// under Alarm's equality. Example: the list holds A and B, and the alarms are B with a new
        /// code, C, and D marked RemovedFromList. The first pass drops A because no alarm names it.
        /// The second pass updates B's value and time, adds a cell for C, and finds no cell for D
        /// to remove.
        /// </summary>
        public override void UpdateList(IEnumerable<Alarm> alarms, bool isSelected)
        {
            if(alarms == null)
            {
                return;
            }

            if (lastStateOfAlarms.SequenceEqual(alarms))
            {
                Messager.LogTrace("[ALARMING]", "UpdateList: same alarms.. useless call");
                return;
            }

            // The set is copied so that later changes to the caller's sequence do not affect the
            // next comparison.
            lastStateOfAlarms = alarms.ToList();

            Messager.LogDebug("[ALARMING]", $"UpdateList: alarms: {alarms?.Count() ?? 0}; main thread={AsyncHelper.IsMainThread}");

            // Works on a snapshot of Cells because cells are removed while iterating. The match
            // here is an exact, case-sensitive comparison of UniqueId with VariableName.
            foreach (var cell in Cells.ToList())
            {
                if (alarms.Any(x => cell.UniqueId.Equals(x.VariableName)) == false)
                {
                    Messager.LogTrace("[ALARMING]", "Remove cell: " + cell.UniqueId);
                    Cells.Remove(cell);
                    cell?.Dispose();
                }
            }

            // Alarms are handled oldest first by LocalTime, so new cells are appended in that
            // order; display order still comes from CellsViewModels.
            foreach (var alarm in alarms.OrderBy(x => x.LocalTime))
            {
                if (alarm.RemovedFromList == true)
                {
                    var toRemove = Cells.FirstOrDefault(x => x.UniqueId.Equals(alarm.VariableName));
                    if (toRemove != null)
                    {
                        Messager.LogTrace("[ALARMING]", "Remove cell: " + alarm.VariableName);
                        Cells.Remove(toRemove);
                        toRemove?.Dispose();
                    }
                }
                else
                {
                    AlarmListCellViewModel cell = null;

                    // An existing cell is matched by variable name ignoring case. Its title and
                    // general properties are kept; only value, event code and timestamp change.
                    cell = Cells.FirstOrDefault(x => string.Equals(x.UniqueId, alarm.VariableName, StringComparison.OrdinalIgnoreCase));

                    if (cell != null)
                    {
                        Messager.LogTrace("[ALARMING]", $"Replace cell: {alarm.VariableName}: {cell.Value.Value} > {alarm.eventCode} at {alarm.Timestamp.ToLocalTime()}");

                        cell.Value.Value = alarm.eventCode.ToString();
                        cell.EventCode = alarm.eventCode;
                        cell.TimeStamp.Value = alarm.Timestamp.ToLocalTime();
                    }
                    else
                    {
                        Messager.LogTrace("[ALARMING]", $"Add cell: {alarm.VariableName}: {alarm.eventCode}");

                        // The variable name serves as both Identifier, which is sent to the
                        // commander, and UniqueId, which is used for matching. isSelected sets
                        // whether a tap selects the new cell.
                        var newCell = new AlarmListCellViewModel(alarm.VariableName, this._provider.Account, Navigation)
                        {
                            Title = { Value = alarm.DisplayName },
                            GeneralProperties = { Value = alarm.GeneralProperties },
                            Value = { Value = alarm.eventCode.ToString() },
                            EventCode = alarm.eventCode,
                            TimeStamp = { Value = alarm.Timestamp.ToLocalTime() },
                            Identifier = alarm.VariableName,
                            UniqueId = alarm.VariableName,
                            SelectionOnTap = { Value = isSelected }
                        };

                        Cells.Add(newCell);
                    }
                }
            }

            // After any update the loading flag is cleared, and the header text and HasItems are
            // recomputed from the current cell count.
            HeaderViewModel.IsLoading.Value = false;
            HeaderViewModel.HasError.Value = false;
            UpdateHeader();
            HasItems.Value = Cells.Any();

            OnPropertyChanged(nameof(CellsViewModels));
        }

        public override void UpdateHeader()
        {
            // Chooses between the zero-alarms label and the active-alarms label based on
            // Cells.Count.
            HeaderViewModel.Information.Value = Net.Shared.Helpers.Resources.GetNumResource(Cells.Count,
                Resources.AppResources.LabelZeroActiveAlarms,
                Resources.AppResources.LabelSomeActiveAlarm);

            HeaderViewModel.HasError.Value = !Cells.Any();
        }

        /// <summary>
        /// Evaluated lazily, so each action sees the selection as it is when the action starts.
        /// </summary>
        public IEnumerable<AlarmListCellViewModel> SelectedItems => Cells.Where(x => x.Selected.Value);
        public async void UnMask()
        {
            try
            {
                // Selected cells are grouped by Source and the commander is called once per group
                // with that group's identifiers. Example: cells from two sources lead to two
                // UnMask calls, one after the other.
                var groups = SelectedItems.GroupBy(x => x.Source);

                foreach (var group in groups)
                {
                    try
                    {
                        foreach (var cell in group)
                        {
                            cell.Loading.Value = true;
                        }

                        // This return leaves the method after the cells have been marked as
                        // loading; the finally block still clears their loading flags.
                        if (_alarmCommander == null)
                        {
                            return;
                        }

                        // A failing call skips the remaining groups, because the exception passes
                        // through finally to the outer catch. That catch is needed because an
                        // async void method has no caller to observe the error.
                        await _alarmCommander.UnMask(group.Select(x => x.Identifier).ToArray());
                    }
                    finally
                    {
                        foreach (var cell in group)
                        {
                            cell.Loading.Value = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex.Message);
            }
        }

        public async void Mask()
        {
            try
            {
                // Same flow as UnMask: one Mask call per source group, with the group's cells
                // showing loading until that call ends.
                var groups = SelectedItems.GroupBy(x => x.Source);

                foreach (var group in groups)
                {
                    try
                    {
                        foreach (var cell in group)
                        {
                            cell.Loading.Value = true;
                        }

                        if (_alarmCommander == null)
                        {
                            return;
                        }

                        await _alarmCommander.Mask(group.Select(x => x.Identifier).ToArray());
                    }
                    finally
                    {
                        foreach (var cell in group)
                        {
                            cell.Loading.Value = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex.Message);
            }
        }

        public async void Ack()
        {
            try
            {
                // Same flow as UnMask: one Ack call per source group. An error stops the remaining
                // groups and is shown as a message.
                var groups = SelectedItems.GroupBy(x => x.Source);

                foreach (var group in groups)
                {
                    try
                    {
                        foreach (var cell in group)
                        {
                            cell.Loading.Value = true;
                        }

                        if (_alarmCommander == null)
                        {
                            return;
                        }

                        await _alarmCommander.Ack(group.Select(x => x.Identifier).ToArray());
                    }
                    finally
                    {
                        foreach (var cell in group)
                        {
                            cell.Loading.Value = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex.Message);
            }
        }

        public void OnAppearing()
        {
            // Asks the provider to poll each time the page appears; nothing happens if there is no
            // provider.
            _provider?.InvokePoll();
        }



        public void OnDisappearing()
        {
            
        }
    }
}
