using ElvaTo.ViewModels.Lists;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ElvaTo.WatchList.Interfaces;
using Net.Shared.Property;
using ElvaTo.Resources;
using Net.Shared.Helpers;
using ElvaTo.WatchList.EventArgs;
using ElvaTo.WebServices.RealTimeData.Models;
using ElvaTo.Core;
using System.ComponentModel;

namespace ElvaTo.WatchList.ViewModel {
    /// <summary>
    /// One watch list backed by a bookmarks provider. InitializeView loads the provider and creates
    /// a cell for each variable. It then listens for real-time values and maps each change onto a
    /// cell by name. Removal comes from a cell's "Remove" message or from a selection, and goes to
    /// both the cells and the provider. The header shows loading, errors and the variable count.
    /// </summary>
    public class WatchListViewModel : ListViewBaseViewModel<WatchListCellViewModel>
    {
        public ObservableCollection<WatchListCellViewModel> Cells { get; set; }
        public ValueProperty<string> Alias { get; set; }
        public ValueProperty<string> WarningText { get; private set; }

        private bool _disposed = false;

        public bool VariableListMode;

        public WatchListViewModel(IBookmarksProvider provider) : base()
        {
            Alias = new ValueProperty<string>(provider.Alias);
            Cells = new ObservableCollection<WatchListCellViewModel>();
            Cells.CollectionChanged += Cells_CollectionChanged;
            WarningText = new ValueProperty<string>();
            _provider = provider;

            // Every list receives the "Remove" message from any cell; only the list holding the
            // cell removes it, so another account's bookmark of the same name stays.
            MessagingCenter.Subscribe<WatchListCellViewModel>(this, "Remove", (sender) =>
            {
                if (Cells.Contains(sender))
                    Remove(new[] { sender });                                
            });

            // Any change to the provider's error text stops the loading indicator. A non-empty
            // text sets HasError and is shown both in the header and as the warning. An empty or
            // null text clears HasError.
            _provider.Error.PropertyChanged += delegate (object sender, PropertyChangedEventArgs args) {
                HeaderViewModel.IsLoading.Value = false;
                HeaderViewModel.HasError.Value = !String.IsNullOrEmpty(_provider.Error.Value);
                HeaderViewModel.Information.Value = _provider.Error.Value;
                WarningText.Value = _provider.Error.Value;
            };
        }

        /// <summary>
        /// This runs on every change to Cells. If a cell that is already selected is present while
        /// the list is not in selection mode, the list switches into selection mode.
        /// </summary>
        private void Cells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!SelectionMode.Value)
            {
                if (Cells.Any(c => c.Selected.Value))
                {
                    this.EnterSelectionMode();
                }
            }
        }

        /// <summary>
        /// The provider must finish InitializeAsync before its Variables are read. The
        /// ValueReceived handler is attached only after the cells exist, so every update has cells
        /// to match against. Each call adds one cell per provider variable.
        /// </summary>
        public async Task<bool> InitializeView(INavigation navigation)
        {
            Navigation = navigation;
            HeaderViewModel.IsLoading.Value = true;
            WarningText.Value = null;
            await _provider.InitializeAsync();
            foreach(var v in this._provider.Variables)
            {
                Cells.Add(new WatchListCellViewModel(v.Name, v.Type, this._provider.Account, v.UnknownVariable));
            }
            _provider.ValueReceived += Provider_UpdateNeeded;
            // The header shows the zero-variables text when the list is empty and the count text
            // otherwise.
            HeaderViewModel.Information.Value = Net.Shared.Helpers.Resources.GetNumResource(this.Cells.Count, AppResources.LabelZeroVariablesToWatch, AppResources.LabelSomeVariablesToWatch);
            HeaderViewModel.IsLoading.Value = false;
            return true;
        }

        /// <summary>
        /// Null arguments are ignored. Any non-null update, even one with no changes, clears the
        /// error state and the warning.
        /// </summary>
        private void Provider_UpdateNeeded(object sender, RealTimeValuesUpdatedArgs eventArgs)
        {
            if (eventArgs != null)
            {
                HeaderViewModel.HasError.Value = false;
                HeaderViewModel.IsLoading.Value = false;
                WarningText.Value = null;
                if (eventArgs.Change.Count > 0)
                {
                    foreach (var change in eventArgs.Change)
                    {
                        // Change.Index is a position in the provider's subscribed Variables; the
                        // cell is found by that name, so removed cells are skipped.
                        var name = _provider.Variables.ElementAtOrDefault(change.Index)?.Name;
                        var variable = this.Cells.FirstOrDefault(c => c.Identifier == name);
                        if (variable != null)
                        {
                            // Only the first value of each change is used. Properties[0] and [1]
                            // supply the title, with [1] preferred when it is non-empty. Indices 2
                            // to 5 are read by HandleValue. ValueUpdated is set only when
                            // Properties is present.
                            variable.Value.Value = change.Values.First().Value;
                            variable.TimeStamp.Value = change.Values.First().Timestamp.ToLocalTime();
                            if (change.Values.First().Properties != null)
                            {
                                variable.Value.Value = HandleValue(variable.Value.Value, change.Values.First().Properties, variable.VariableType);
                                variable.Title.Value = !string.IsNullOrEmpty(change.Values.First().Properties[1]) ? change.Values.First().Properties[1] : change.Values.First().Properties[0];
                                variable.ValueUpdated.Value = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks a display text for the raw value. For a Bit, "true" in any casing or "1" selects
        /// properties[3], and anything else selects properties[4]. An Alarm uses properties[5], and
        /// every other type uses properties[2]. If the chosen entry is empty, the raw string is
        /// kept. For example, a Bit with value "1" and properties[3] "On" shows "On". The array
        /// must reach the index being read.
        /// </summary>
        private string HandleValue(object variableValue, string[] properties, Core.Const.VariableTypes variableType)
        {
            string baseValue = variableValue?.ToString();
            string gtpValue = variableType == ElvaTo.Core.Const.VariableTypes.Bit
                                   ? string.Equals(baseValue, "true", StringComparison.OrdinalIgnoreCase) || baseValue == "1" ? properties[3] : properties[4]
                                   : variableType == ElvaTo.Core.Const.VariableTypes.Alarm
                                   ? properties[5]
                                   : properties[2];
            return string.IsNullOrEmpty(gtpValue) ? baseValue : gtpValue;
        }

        /// <summary>
        /// The input is copied into a list first, because it may be a lazy query, such as
        /// SelectedItems, that changes while cells are removed. Each identifier is passed to the
        /// provider separately.
        /// </summary>
        internal void RemoveSelected(IEnumerable<WatchListCellViewModel> viewModels)
        {
            foreach (var cell in viewModels.ToList())
            {
                Cells.Remove(cell);
                _provider.Remove(new[] { cell.Identifier });
            }            
        }

        private void OnRefreshError(Exception exc)
        {
            HeaderViewModel.HasError.Value = true;
            HeaderViewModel.IsLoading.Value = false;
            HeaderViewModel.Information.Value = exc.InnerException != null ? exc.InnerException.Message : exc.Message;
            WarningText.Value = HeaderViewModel.Information.Value;
        }

        /// <summary>
        /// This is a lazy query over CellsViewModels. It is re-evaluated every time it is
        /// enumerated.
        /// </summary>
        public IEnumerable<WatchListCellViewModel> SelectedItems
        {
            get
            {
                return this.CellsViewModels.Where(x => x.Selected.Value);
            }
        }

        private readonly IBookmarksProvider _provider;

        /// <summary>
        /// The flag makes repeated calls do nothing. The message subscription and the ValueReceived
        /// handler are removed before the provider is disposed.
        /// </summary>
        public override void Dispose()
        {
            if (_disposed) return;
            MessagingCenter.Unsubscribe<WatchListCellViewModel>(this, "Remove");
            _disposed = true;
            _provider.ValueReceived -= Provider_UpdateNeeded;
            _provider?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// After the cells and provider entries are removed, the header count text is refreshed
        /// from the remaining cells.
        /// </summary>
        public void Remove(IEnumerable<WatchListCellViewModel> viewModels)
        {
            RemoveSelected(viewModels.ToList());
            HeaderViewModel.Information.Value = Net.Shared.Helpers.Resources.GetNumResource(this.Cells.Count, AppResources.LabelZeroVariablesToWatch, AppResources.LabelSomeVariablesToWatch);
        }        
    }
}
