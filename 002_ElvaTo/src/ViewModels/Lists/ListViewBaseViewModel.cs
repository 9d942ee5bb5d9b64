/*
 * Holds the cell view models shown by a list and keeps them in step with the view. Every change to
 * the cells goes through AddCells or ReplaceCells. Each raises a Replace-style change, so new
 * cells get their tap and selection handlers, and removed cells lose them and are disposed.
 * CreateCellsForUI then rebuilds the list as a new sorted, truncated copy and raises property
 * changes for binding. Cell selection drives the shared SelectionMode flag, and taps are forwarded
 * through the Navigate event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Helpers;
using ElvaTo.ViewModels.Cells;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.ViewModels.Lists
{
    public abstract class ListViewBaseViewModel<TViewModel> : NotifyProperty, IListViewBaseViewModel<TViewModel>, IListViewPreviewViewModel<TViewModel>
    {
        protected bool disposed;

        internal INavigation Navigation;

        /// <summary>
        /// Deselect all cells and remove the selection mode
        /// </summary>
        public Command UnSelectAllCommand { get; set; }

        public event EventHandler Navigate;

        public ListViewHeaderViewModel HeaderViewModel { get; set; }

        public ValueProperty<bool> SelectionMode { get; set; }

        public bool ShowContextActions { get; set; }

        /// <summary>
        /// Upper bound on how many cells CreateCellsForUI keeps; the default int.MaxValue sets no
        /// limit.
        /// </summary>
        protected int MaxCellsCount { get; set; } = int.MaxValue;

        /// <summary>
        /// The ListView CellsSource
        /// //https://github.com/xamarin/Xamarin.Forms/issues/12245
        /// The CellsSource must not be an ObservableCollection. 
        /// It has to be a List, an array or a list that dose not implement INotifyCollectionChanged.
        /// </summary>
        public IList<TViewModel> CellsViewModels { get; private set; } = new List<TViewModel>();

        /// <summary>
        /// Sort key used by CreateCellsForUI; while it is null, cells keep their insertion order.
        /// </summary>
        protected Func<TViewModel, object> OrderingFn { get; set; }
        protected bool InverseOrder { get; set; } = false;

        public virtual bool HasItems => CellsViewModels.Count > 0;

        public ValueProperty<bool> PreviewMode { get; set; }

        public ValueProperty<bool> FullMode { get; set; }


        protected ListViewBaseViewModel()
        {
            this.UnSelectAllCommand = new Command(() => this.Select(false));
            this.HeaderViewModel = new ListViewHeaderViewModel();
            this.SelectionMode = new ValueProperty<bool>(false);
            this.PreviewMode = new ValueProperty<bool>(false);
            this.FullMode = new ValueProperty<bool>(true);

            // Keeps FullMode as the negation of PreviewMode, so setting PreviewMode to true turns
            // FullMode to false.
            this.PreviewMode.PropertyChanged += (sender, args) => this.FullMode.Value = !this.PreviewMode.Value;

            // This runs before any subclass constructor body, so OrderingFn is still null and the
            // result is just a fresh empty list.
            CreateCellsForUI();
        }

        void CreateCellsForUI()
        {
            // Assigns a new List instead of changing the old one, so the bound view sees a new
            // instance when the change is raised. With MaxCellsCount 3 and five cells, only the
            // first three after sorting stay, and later AddCells calls append to that trimmed
            // list.
            this.CellsViewModels = OrderingFn == null ? this.CellsViewModels.Take(MaxCellsCount).ToList() : (InverseOrder ? this.CellsViewModels.OrderByDescending(OrderingFn).Take(MaxCellsCount).ToList() : this.CellsViewModels.OrderBy(OrderingFn).Take(MaxCellsCount).ToList());

            this.OnPropertyChanged(nameof(this.CellsViewModels));
            // HasItems is computed from the count, so it needs its own notification whenever the
            // list is replaced.
            this.OnPropertyChanged(nameof(this.HasItems));
        }

        public void ClearCells()
        {
            this.ReplaceCells(null);
        }

        public void AddCells(IEnumerable<TViewModel> cells)
        {
            this.CellsViewModels.AddRange(cells);
            // Built as Replace with an empty old-items list, so the handler only wires up the
            // added cells and disposes nothing.
            this.OnCellsViewModels_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, cells.ToList(), new List<TViewModel>()));

            CreateCellsForUI();
        }

        public void ReplaceCells(IEnumerable<TViewModel> newCells)
        {
            // Snapshot taken before Clear so the old cells can still be unwired and disposed
            // afterwards.
            var oldCells = this.CellsViewModels.ToList();

            this.CellsViewModels.Clear();
            // A null argument simply empties the list; ClearCells relies on this.
            if (newCells != null)
                this.CellsViewModels.AddRange(newCells);

            // The old cells are passed as the removed items, so each one loses its handlers and,
            // if disposable, is disposed.
            this.OnCellsViewModels_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newCells?.ToList() ?? new List<TViewModel>(), oldCells));

            CreateCellsForUI();
        }

        protected virtual void OnCellsViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only cells deriving from ListViewCellBaseViewModel get tap and selection handlers;
            // other item types are left unwired.
            foreach (var cell in e.NewItems.OfTypeOrNull<ListViewCellBaseViewModel>())
            {
                cell.Tapped += ListViewCellBaseViewModel_Tapped;
                cell.ItemSelectionStatusChanged += ListViewCellBaseViewModel_ItemSelectionStatusChanged;
            }

            foreach (var cell in e.OldItems.OfTypeOrNull<ListViewCellBaseViewModel>())
            {
                cell.Tapped -= ListViewCellBaseViewModel_Tapped;
                cell.ItemSelectionStatusChanged -= ListViewCellBaseViewModel_ItemSelectionStatusChanged;
            }

            // Removed cells are disposed here, so a cell should not be reused once it has been
            // replaced or cleared.
            foreach (var cell in e.OldItems.OfTypeOrNull<IDisposable>())
            {
                cell.Dispose();
            }
        }

        void ListViewCellBaseViewModel_ItemSelectionStatusChanged(object sender, bool selected)
        {
            // The first cell that becomes selected switches the whole list into selection mode;
            // further selections while in the mode change nothing here.
            if (selected && !this.SelectionMode.Value)
                this.EnterSelectionMode();
        }

        void ListViewCellBaseViewModel_Tapped(object sender, System.EventArgs e)
        {
            // The tapped cell is passed as sender, so Navigate handlers learn which cell was hit.
            Navigate?.Invoke(sender, e);
        }

        public virtual void EnterSelectionMode()
        {
            this.SelectionMode.Value = true;
            // Cells with SelectionEnabled false keep SelectionOnTap off, so only selectable cells
            // switch to selecting on tap.
            foreach (var cellViewModel in this.CellsViewModels.OfType<ListViewCellBaseViewModel>())
                cellViewModel.SelectionOnTap.Value = cellViewModel.SelectionEnabled;
        }

        public virtual void ExitSelectionMode()
        {
            foreach (var cellViewModel in this.CellsViewModels.OfType<ListViewCellBaseViewModel>())
            {
                cellViewModel.SelectionOnTap.Value = false;
                // Selected is cleared on every cell regardless of SelectionEnabled, unlike Select,
                // which skips cells that cannot be selected.
                cellViewModel.Selected.Value = false;
            }
            this.SelectionMode.Value = false;
        }

        public virtual void Select(bool value)
        {
            // Cells with SelectionEnabled false are skipped, so UnSelectAllCommand leaves them
            // untouched.
            foreach (var cellViewModel in this.CellsViewModels.OfType<ListViewCellBaseViewModel>().Where(x => x.SelectionEnabled))
                cellViewModel.Selected.Value = value;
        }

        protected virtual void RemoveAll()
        {
            this.ClearCells();
        }

        public virtual void Refresh()
        {
        }

        public virtual void Dispose()
        {
            // The flag is set before RemoveAll, so code run during removal can already see the
            // object as disposed.
            disposed = true;
            // By default RemoveAll clears through ReplaceCells(null), which unwires and disposes
            // every current cell.
            this.RemoveAll();
        }
    }
}
