/*
 * Backs one level of the browsing list: it loads the cells for its branch from the provider,
 * raises navigation or details requests when a cell is tapped, and runs bulk favorite and trend
 * actions on the selected cells. Single-cell bookmark and trend toggles arrive through cell events
 * and are written to storage in the handlers. The multiBookmarking and multiTrending flags mute
 * those handlers while a bulk action sets the same cell values, so storage is not written twice.
 * Cell event subscriptions follow the cell collection, and after each await the disposed flag is
 * checked so a page that is gone does not update cells.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Browsing.EventArgs;
using ElvaTo.Browsing.Interfaces;
using ElvaTo.Core.Const;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.ViewModels.Lists;
using Xamarin.Forms;

#endregion

namespace ElvaTo.Browsing.ViewModel
{
    public class BrowsingListViewModel : ListViewBaseViewModel<BrowsingCellViewModel>
    {
        #region Fields

        /// <summary>
        /// True while a bulk favorite action, or a rollback in Vm_BookmarkedChanged, is setting
        /// Bookmarked values, so the change handler ignores them.
        /// </summary>
        private bool multiBookmarking;
        /// <summary>
        /// True while AddToTrended or RemoveFromTrended sets Trended values, so Vm_TrendedChanged
        /// does not write them again.
        /// </summary>
        private bool multiTrending;

        private readonly IBookmarkStorage _bookmarkStorage;
        private readonly ITrendStorage _trendStorage;

        #endregion

        #region Events

        public event EventHandler<NavigateEventArgs> NavigationRequest;
        public event EventHandler<OpenDetailsEventArgs> OpenDetailsRequest;

        #endregion

        #region Properties

        public IBrowsingProvider Provider { get; private set; }
        public TaldaTec Account { get; private set; }
        public List<string> Branch { get; private set; }
        public List<string> BranchLabels { get; private set; }
        public ValueProperty<string> WarningText { get; private set; }

        /// <summary>
        /// Re-evaluated on every enumeration, so it reflects the cells' Selected values at that
        /// moment.
        /// </summary>
        public IEnumerable<BrowsingCellViewModel> SelectedItems =>
            CellsViewModels.Where(x => x.Selected.Value);

        #endregion

        #region Constructor

        public BrowsingListViewModel(List<string> branch, List<string> branchLabels, IBrowsingProvider provider)
        {
            Provider = provider ?? throw new ArgumentNullException(nameof(provider));
            _bookmarkStorage = Kernel.Get<IBookmarkStorage>(true);
            _trendStorage = Kernel.Get<ITrendStorage>(true);
            WarningText = new ValueProperty<string>();

            Account = provider.Account;
            Branch = branch ?? throw new ArgumentNullException(nameof(branch));
            BranchLabels = branchLabels ?? throw new ArgumentNullException(nameof(branchLabels));

            // Shown until FillBranch replaces the header text with the branch labels.
            HeaderViewModel.Information.Value = AppResources.LabelWaitingForValues;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Used by the compact iPhone toolbar. The choice is matched by its localized label, so
        /// Cancel or a dismissal matches no branch and nothing happens.
        /// </summary>
        public async Task CallSecondaryMenu()
        {
            try
            {
                var result = await Messager.ActionSheet(string.Empty, 
                    AppResources.ButtonCancel, 
                    null, 
                    AppResources.ButtonSelectAll,
                    AppResources.ButtonUnSelectAll,
                    AppResources.ButtonFavorite,
                    AppResources.ButtonUnfavorite,
                    AppResources.ButtonTrended,
                    AppResources.ButtonUntrended);

                if (result == AppResources.ButtonSelectAll)
                {
                    Select(true);
                }
                else if (result == AppResources.ButtonUnSelectAll)
                {
                    Select(false);
                }
                else if (result == AppResources.ButtonFavorite)
                {
                    await AddToFavorites();
                }
                else if (result == AppResources.ButtonUnfavorite)
                {
                    await UnFavorite();
                }
                else if (result == AppResources.ButtonTrended)
                {
                    await AddToTrended();
                }
                else if (result == AppResources.ButtonUntrended)
                {
                    await RemoveFromTrended();
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        /// <summary>
        /// The root level has an empty branch path.
        /// </summary>
        public bool IsRoot()
        {
            return !Branch.Any();
        }

        /// <summary>
        /// Loads the cells for the current branch, then swaps them in on the main thread and sets
        /// the header to the labels joined with "&gt;", for example ["Plant","Pump"] gives
        /// "Plant&gt;Pump".
        /// </summary>
        public async Task FillBranch()
        {
            var items = await Provider.GetVariablesAndBranchesAsViewModels(Branch);
            
            //Don't want to mangle another ViewModel's cells if we happen to be disposed
            if (disposed) return;
            
            Device.BeginInvokeOnMainThread(() =>
            {
                // Checked again because disposal can happen between scheduling this work and it
                // running on the main thread.
                if (disposed) return;
                
                ReplaceCells(items);

                HeaderViewModel.IsLoading.Value = false;
                HeaderViewModel.Information.Value = string.Join(">", BranchLabels ?? Enumerable.Empty<string>());
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps cell event subscriptions in step with the collection: cells that are added get the
        /// tap, bookmark and trend handlers, and cells that are removed lose them, so replaced
        /// cells stop calling this view model.
        /// </summary>
        protected override void OnCellsViewModels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnCellsViewModels_CollectionChanged(sender, e);

            //In case we swap out the items for an existing tabbed view
            //Make sure to keep the new items up to date on toggle if not swapping out the entire item

            foreach (var vm in e.NewItems.OfTypeOrNull<BrowsingCellViewModel>())
            {
                vm.Tapped += ItemTapped;
                vm.BookmarkedChanged += Vm_BookmarkedChanged;
                vm.TrendedChanged += Vm_TrendedChanged;
            }

            foreach (var vm in e.OldItems.OfTypeOrNull<BrowsingCellViewModel>())
            {
                vm.Tapped -= ItemTapped;
                vm.BookmarkedChanged -= Vm_BookmarkedChanged;
                vm.TrendedChanged -= Vm_TrendedChanged;
            }
        }

        /// <summary>
        /// Persists a single trend toggle from the cell's new Trended value; bulk changes are
        /// skipped through multiTrending.
        /// </summary>
        private void Vm_TrendedChanged(object sender, bool e)
        {
            try
            {
                if(disposed || multiTrending)
                {
                    return;
                }

                if (!(sender is BrowsingCellViewModel browsingCell))
                {
                    return;
                }

                if (browsingCell.Trended.Value)
                {
                    _trendStorage.Add(browsingCell.Source.Id, browsingCell.Identifier);
                }
                else
                {
                    _trendStorage.Remove(browsingCell.Source.Id, browsingCell.Identifier);
                }
            }
            catch (Exception exception)
            {
                Messager.Error(exception);
            }
        }

        /// <summary>
        /// The cell has already changed, so its previous state is the inverse of Bookmarked. If
        /// storage fails, the cell is set back to that state with multiBookmarking raised so the
        /// rollback does not re-enter this handler.
        /// </summary>
        private async void Vm_BookmarkedChanged(object sender, bool e)
        {
            if (disposed || multiBookmarking) return;

            var browsingCell = sender as BrowsingCellViewModel;

            if (browsingCell == null)
            {
                return;
            }

            var wasBookmarked = !browsingCell.Bookmarked.Value;

            try
            {
                if (wasBookmarked)
                {
                    await _bookmarkStorage.Remove(browsingCell.Source.Id, new List<string>() { browsingCell.Identifier });
                }
                else
                {
                    await _bookmarkStorage.Add(new BookmarkedVariable()
                    {
                        AccountId = browsingCell.Source.Id,
                        Name = browsingCell.Identifier,
                        Type = browsingCell.VariableType
                    });
                }
            }
            catch (Exception exception)
            {
                var wasMultiBookmarking = multiBookmarking;
                multiBookmarking = true;
                browsingCell.Bookmarked.Value = wasBookmarked;
                multiBookmarking = wasMultiBookmarking;
                Messager.Error(exception);
            }
        }

        /// <summary>
        /// In selection mode a tap only toggles that cell's selection. Otherwise a variable cell
        /// raises OpenDetailsRequest and a branch cell raises NavigationRequest.
        /// </summary>
        private void ItemTapped(object sender, System.EventArgs e)
        {
            try
            {
                if(disposed) return;

                var item = sender as BrowsingCellViewModel;

                if (item == null)
                {
                    return;
                }

                if (SelectionMode.Value)
                {
                    item.ReverseSelected();
                    return;
                }

                if (CanOpenDetails(item))
                {
                    OpenDetailsRequest?.Invoke(this, new OpenDetailsEventArgs()
                    {
                        Account = Account,
                        VariableType = item.VariableType,
                        Identifier = item.Identifier
                    });
                }
                else
                {
                    NavigationRequest?.Invoke(this, new NavigateEventArgs()
                    {
                        Destination = item.GetBranch(),
                        DestinationLabel = item.GetBranchLabel(),
                        VariableType = item.VariableType
                    });
                }
            }
            catch (Exception exception)
            {
                Messager.Error(exception);
            }
        }

        /// <summary>
        /// Any non-null cell that is not a branch counts as an openable variable.
        /// </summary>
        public bool CanOpenDetails(BrowsingCellViewModel item)
        {
            return item != null && item.VariableType != VariableTypes.Branch;
        }

        /// <summary>
        /// Each selected cell is stored and then marked, one at a time; an error stops the loop, so
        /// earlier cells stay favorited.
        /// </summary>
        public async Task AddToFavorites()
        {
            try
            {
                multiBookmarking = true;

                foreach (var item in SelectedItems)
                {
                    await _bookmarkStorage.Add(new BookmarkedVariable()
                    {
                        AccountId = item.Source.Id,
                        Name = item.Identifier,
                        Type = item.VariableType
                    });

                    item.Bookmarked.Value = true;
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
            finally
            {
                multiBookmarking = false;
            }
        }
        
        public async Task UnFavorite()
        {
            try
            {
                multiBookmarking = true;

                // Grouping by account gives one Remove call per account. Example: three selected
                // cells, two from account A and one from B, make two calls.
                var items = SelectedItems.ToList().GroupBy(x => x.Source.Id);

                foreach (var item in items)
                {
                    foreach (var cell in item)
                    {
                        cell.Bookmarked.Value = false;
                    }

                    await _bookmarkStorage.Remove(item.Key, item.Select(x => x.Identifier));
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
            finally
            {
                multiBookmarking = false;
            }
        }
        
        public async Task AddToTrended()
        {
            try
            {
                multiTrending = true;

                // Only register cells can be trended; the ToList below fixes the set before the
                // awaits start.
                var items = SelectedItems.Where(x => x.IsRegister.Value);

                foreach (var item in items.ToList())
                {
                    await _trendStorage.Add(item.Source.Id, item.Identifier);

                    item.Trended.Value = true;
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
            finally
            {
                multiTrending = false;
            }
        }

        public async Task RemoveFromTrended()
        {
            try
            {
                multiTrending = true;

                // Filters to register cells like AddToTrended, then groups by account as
                // UnFavorite does so each account gets one Remove call.
                var items = SelectedItems.Where(x => x.IsRegister.Value).ToList().GroupBy(x => x.Source.Id);

                foreach (var item in items)
                {
                    foreach (var cell in item)
                    {
                        cell.Trended.Value = false;
                    }

                    await _trendStorage.Remove(item.Key, item.Select(x => x.Identifier).ToList());
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
            finally
            {
                multiTrending = false;
            }
        }

        /// <summary>
        /// Asks storage for the bookmark state of every non-branch cell in one call and sets each
        /// cell's flag. A cell whose identifier is not in the result is marked as not bookmarked.
        /// </summary>
        public async Task RefreshBookmarks()
        {
            try
            {
                if (CellsViewModels == null)
                {
                    return;
                }

                var bookmarksToLookup = CellsViewModels
                    .Where(x => x.VariableType != VariableTypes.Branch)
                    .Select(cell => new BookmarkedVariable()
                    {
                        AccountId = cell.Source.Id,
                        Type = cell.VariableType,
                        Name = cell.Identifier
                    })
                    .ToList();

                var bookmarked = await _bookmarkStorage.AreBookmarked(bookmarksToLookup);
                
                //In case we've already been disposed
                if (disposed) return;
                
                var bookmarkableCells = CellsViewModels.Where(x => x.VariableType != VariableTypes.Branch);

                foreach (var cell in bookmarkableCells)
                {
                    cell.Bookmarked.Value = bookmarked.TryGetValue(cell?.Identifier ?? string.Empty, out var isBookmarked) && isBookmarked;
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        #endregion
    }
}
