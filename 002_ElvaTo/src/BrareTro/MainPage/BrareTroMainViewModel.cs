/*
 * Builds one cell view model per account and keeps WebVues in step with later changes to the
 * account collection. The list header shows a fixed label with loading switched off.
 */
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Resources;
using ElvaTo.ViewModels.Lists;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Net.Shared;

namespace ElvaTo.BrareTro.MainPage
{
    public class BrareTroMainViewModel
    {
        readonly IAccountManagement _serverManagement;

        public IList<BrareTroCellViewModel> WebVues { get; set; }
        public ListViewHeaderViewModel HeaderViewModel { get; set; }

        public BrareTroMainViewModel() : this(Kernel.Get<IAccountManagement>(true))
        {
        }

        public BrareTroMainViewModel(IAccountManagement serverManagement)
        {
            _serverManagement = serverManagement;
            // WebVues must stay an ObservableCollection, because the change handler casts it back.
            // Assigning another IList type would make that cast throw.
            WebVues = new ObservableCollection<BrareTroCellViewModel>(serverManagement.Accounts.Select(x => new BrareTroCellViewModel(x)));

            HeaderViewModel = new ListViewHeaderViewModel
            {
                Information = { Value = AppResources.LabelAvailableWebVues },
                IsLoading = { Value = false },
            };

            // From here on, every change to the accounts collection is mirrored into WebVues by
            // the handler.
            serverManagement.Accounts.CollectionChanged += Servers_CollectionChanged;
        }

        void Servers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Cells follow the accounts by index, so only the changed accounts' cells are
            // replaced and the others keep their loading and error state; a reset rebuilds all.
            var cells = (ObservableCollection<BrareTroCellViewModel>)WebVues;
            // A Reset carries no item lists, so the cells are rebuilt from the accounts as they
            // are now.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                cells.Clear();
                foreach (var account in _serverManagement.Accounts)
                    cells.Add(new BrareTroCellViewModel(account));
                return;
            }
            // Each removal shifts the following cells down, so the same index is removed
            // repeatedly. For example, two old items at index 1 remove the cells that were at 1
            // and 2. A Move or Replace supplies both lists, so it runs this removal and then the
            // insert loop below.
            for (var i = 0; i < (e.OldItems?.Count ?? 0); i++)
                cells.RemoveAt(e.OldStartingIndex);
            // New cells are built from the accounts collection at the new indexes rather than from
            // NewItems.
            for (var i = 0; i < (e.NewItems?.Count ?? 0); i++)
                cells.Insert(e.NewStartingIndex + i, new BrareTroCellViewModel(_serverManagement.Accounts[e.NewStartingIndex + i]));
        }
    }
}
