/*
 * Tracks the locations known to the storage service and one selected location for a navigation bar
 * with left, right and pick actions. Construction and every AreasChanged event run
 * UpdateLocationCollection, which replaces Areas, rebuilds the cached labels and chooses the
 * selection. Each new selection refreshes the label and arrows on the main thread and raises
 * Navigated. Left and right step through leaf areas only, while pick offers every area.
 */
using Net.Shared.Helpers;
using Net.Shared;
using Net.Shared.Property;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Resources;
using ElvaTo.WebServices.GeoServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.Garlatia
{
    public class NavigationViewModel : NotifyProperty, IDisposable
    {
        private class DisplayLocation
        {
            public GeoLocationModel Location { get; set; }
            public DisplayLocation Parent { get; set; }
            public bool DisplayAlias { get; set; }
            public bool DisplayParent { get; set; }

            public DisplayLocation(GeoLocationModel loc)
            {
                Location = loc;
            }

            /// <summary>
            /// Prefixes the parent's own label only when DisplayParent is set, and recurses, so the
            /// chain grows only while each level is itself marked. Example: Room A under Floor 1
            /// gives Floor 1 &gt; Room A.
            /// </summary>
            private string LocalText
            {
                get
                {
                    if (Parent == null || !DisplayParent)
                    {
                        return Location.DisplayText;
                    }

                    return Parent.LocalText + " > " + Location.DisplayText;
                }
            }

            /// <summary>
            /// Appends the source account alias in parentheses when the areas come from more than
            /// one account, e.g. Room A (alias).
            /// </summary>
            public string Text
            {
                get
                {
                    if (!DisplayAlias)
                    {
                        return LocalText;
                    }

                    return LocalText + " (" + Location.Source.Alias + ")";
                }
            }
        }
        
        private IGarlatiaStorage _garlatiaStorage;
        /// <summary>
        /// The storage's most pertinent location at the previous update, kept to notice when it
        /// changes.
        /// </summary>
        private GeoLocationModel _lastMostPertinentArea;
        private GeoLocationModel _selectedLocation;

        private bool _disposed;

        public event EventHandler<GeoLocationModel> Navigated;

        public List<GeoLocationModel> Areas { get; set; }
        private Cached<List<DisplayLocation>> DisplayLocations { get; set; }
        /// <summary>
        /// Areas whose Name does not occur in any area's ParentName. The test is a substring match,
        /// and the list is rebuilt on every access in Areas order.
        /// </summary>
        private List<GeoLocationModel> Leafs { get { return Areas.Where(leaf => !Areas.Any(x => x.ParentName.Contains(leaf.Name))).ToList(); } }

        public ICommand LeftCommand { get; set; }
        public ICommand PickCommand { get; set; }
        public ICommand RightCommand { get; set; }

        public ValueProperty<string> LocationText { get; set; }
        public ValueProperty<bool> LeftVisibility { get; set; }
        public ValueProperty<bool> RightVisibility { get; set; }

        public bool CanOpen
        {
            get { return Areas.Count > 0; }
        }
        public GeoLocationModel SelectedLocation
        {
            get { return _selectedLocation; }
            private set
            {
                // Repeated null assignments are ignored. Any non-null assignment, even of the same
                // location, refreshes the display and raises Navigated again.
                if (value == null && _selectedLocation == null)
                {
                    return;
                }

                _selectedLocation = value;

                PostPropertyChanged("SelectedLocation");
                UpdateInformation();

                Navigated?.Invoke(this, _selectedLocation);
            }
        }
        
        public NavigationViewModel() : base()
        {
            Areas = new List<GeoLocationModel>();
            DisplayLocations = new Cached<List<DisplayLocation>>(() =>
            {
                bool multipleAccounts = Areas.Select(x => x.Source).Distinct().Count() > 1;
                List<DisplayLocation> res = Areas.Select(x => new DisplayLocation(x) { DisplayAlias = multipleAccounts }).ToList();
                var perAccount = res.GroupBy(g => g.Location.Source).Select(x => x.ToList()).ToList();
                foreach (var perAccountLocation in perAccount)
                {
                    foreach (DisplayLocation location in perAccountLocation)
                    {
                        // Parent is the first location of the same account whose FullName equals
                        // this location's ParentName, ignoring case.
                        location.Parent = perAccountLocation.FirstOrDefault(x => string.Equals(x.Location.FullName, location.Location.ParentName, StringComparison.CurrentCultureIgnoreCase));
                        // The parent path is shown only to tell locations apart: another location
                        // of the same account must have the identical DisplayText, compared
                        // case-sensitively. Two Room A entries under different floors become Floor
                        // 1 > Room A and Floor 2 > Room A.
                        location.DisplayParent = location.Parent != null && perAccountLocation.Any(x => x!=location && string.Equals(x.Location.DisplayText, location.Location.DisplayText));
                    }
                }
                return res;
            });
            
            LocationText = new ValueProperty<string>(AppResources.LabelZeroLocations);
            LeftVisibility = new ValueProperty<bool>(false);
            RightVisibility = new ValueProperty<bool>(false);

            LeftCommand = new Command(this.MoveLeft);
            RightCommand = new Command(this.MoveRight);
            PickCommand = new Command(this.PickCommand_Execute);

            _garlatiaStorage = Kernel.Get<IGarlatiaStorage>();
            _garlatiaStorage.AreasChanged += GarlatiaTrackerOnAreasChanged;
            
            UpdateLocationCollection();
        }

        private async void PickCommand_Execute(object obj)
        {
            try
            {
                if (!CanOpen)
                {
                    return;
                }

                string selectedLocationName = await Messager.ActionSheet(
                    AppResources.TitleNavigate, 
                    AppResources.ButtonCancel,
                    null,
                    DisplayLocations.Value.Select(x => x.Text).ToArray());

                // The chosen text is matched back to its location. Cancelling, or a string that
                // matches nothing, leaves the selection unchanged, and duplicate labels resolve to
                // the first match.
                var selectedLocation = DisplayLocations.Value.FirstOrDefault(x => x.Text == selectedLocationName)?.Location;
                if (selectedLocation == null)
                {
                    return;
                }

                SelectedLocation = selectedLocation;
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        private void GarlatiaTrackerOnAreasChanged(bool forceUiUpdate)
        {
            UpdateLocationCollection();
        }

        public void MoveRight()
        {
            try
            {
                if (SelectedLocation == null)
                {
                    return;
                }

                // If the selection is not a leaf, IndexOf(null) gives -1, so MoveRight jumps to
                // the first leaf. With 3 leaves and the third selected, index 2 is not below 2, so
                // nothing happens.
                int index = Leafs.IndexOf(Leafs.FirstOrDefault(x => x?.FullName == SelectedLocation?.FullName));
                if (index < Leafs.Count - 1)
                {
                    SelectedLocation = Leafs[index + 1];
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        public void MoveLeft()
        {
            try
            {
                if (SelectedLocation == null)
                {
                    return;
                }

                int index = Leafs.IndexOf(Leafs.FirstOrDefault(x => x?.FullName == SelectedLocation?.FullName));
                // The index must be at least 1. With the first leaf selected, or a non-leaf
                // selection (-1), the selection stays as it is.
                if (index > 0)
                {
                    SelectedLocation = Leafs[index - 1];
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        public void UpdateLocationCollection()
        {
            try
            {
                Areas = _garlatiaStorage.Locations.ToList();
                this.DisplayLocations.UpdateCache();
                GeoLocationModel garlatiaArea = _garlatiaStorage.MostPertinentLocation;
                // The selection follows the storage's most pertinent location in four cases:
                // nothing is selected, there is no previous or no current pertinent location, or
                // the pertinent location's FullName changed, ignoring case.
                if (SelectedLocation == null || _lastMostPertinentArea == null || garlatiaArea == null || !string.Equals(_lastMostPertinentArea.FullName, garlatiaArea.FullName, StringComparison.CurrentCultureIgnoreCase))
                {
                    SelectedLocation = garlatiaArea;
                }
                else
                {
                    
                    // Otherwise the user's choice is kept but swapped for the same-named object in
                    // the new Areas list, because UpdateInformation looks up display entries with
                    // == against that list. If the choice is gone, the pertinent location is used.
                    SelectedLocation = Areas.FirstOrDefault(q => string.Equals(q.FullName, SelectedLocation.FullName, StringComparison.CurrentCultureIgnoreCase)) ?? garlatiaArea;
                }

                _lastMostPertinentArea = garlatiaArea;
            }
            catch (Exception ex)
            {
                Messager.LogError("[LOCATING]", ex.Message);
            }
        }

        public void UpdateInformation()
        {
            AsyncHelper.PostInMainThread(() =>
            {
                // The posted action can run after Dispose, so the flag is checked on the main
                // thread.
                if (_disposed)
                {
                    return;
                }

                var selectedDisplayLocation = DisplayLocations.Value.FirstOrDefault(x => x.Location == SelectedLocation);

                // The arrows appear only when there are at least two leaves and the selection is
                // one of them.
                if (SelectedLocation != null && Leafs.Count > 1 && Leafs.IndexOf(SelectedLocation) >= 0)
                {
                    // This index is 1-based. With 3 leaves, the first leaf shows only the right
                    // arrow and the last only the left.
                    int index = Leafs.IndexOf(SelectedLocation) + 1;
                    
                    LocationText.Value = selectedDisplayLocation?.Text?.ToUpper().Trim();

                    RightVisibility.Value = index < Leafs.Count;
                    LeftVisibility.Value = index > 1;
                }
                else
                {
                    LocationText.Value = selectedDisplayLocation?.Text?.ToUpper().Trim();

                    LeftVisibility.Value = false;
                    RightVisibility.Value = false;
                }
            });
        }

        public void Dispose()
        {
            // The flag is set before unhooking, so any update already posted to the main thread
            // does nothing.
            _disposed = true;
            if (_garlatiaStorage == null)
            {
                return;
            }

            _garlatiaStorage.AreasChanged -= GarlatiaTrackerOnAreasChanged;
        }
    }
}
