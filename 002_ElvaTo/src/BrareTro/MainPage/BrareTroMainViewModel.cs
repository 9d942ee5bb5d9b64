using ElvaTo.Authentication.Interfaces;
using ElvaTo.Resources;
using ElvaTo.ViewModels.Lists;
using System.Collections.Generic;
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
            // One cell per account, active or not, unlike the tabbed page which keeps only active
            // accounts.
            WebVues = new List<BrareTroCellViewModel>(serverManagement.Accounts.Select(x => new BrareTroCellViewModel(x)));

            HeaderViewModel = new ListViewHeaderViewModel
            {
                Information = { Value = AppResources.LabelAvailableWebVues },
                IsLoading = { Value = false },
            };

            // Subscription is never removed, so the account manager keeps this view model
            // reachable.
            serverManagement.Accounts.CollectionChanged += Servers_CollectionChanged;
        }

        void Servers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds every cell on any collection change, so loading and error state of existing
            // cells is lost; the property raises no change notification.
            WebVues = new List<BrareTroCellViewModel>(_serverManagement.Accounts.Select(x => new BrareTroCellViewModel(x)));
        }
    }
}
