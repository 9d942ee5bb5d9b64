/*
 * Groups one or more watch lists so they can be shown and torn down together. InitializeAsync must
 * be called with the navigation to use. It subscribes once to "Show" from any cell and then
 * initializes each list in turn. Dispose drops that subscription and disposes every list.
 */
using Newtonsoft.Json;
using ElvaTo.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.WatchList.ViewModel {
    public class WatchListCollectionViewModel : IDisposable
    {
        public ObservableCollection<WatchListViewModel> ViewModels { get; set; }
        
        public WatchListCollectionViewModel(WatchListViewModel viewModel)
        {
            ViewModels = new ObservableCollection<WatchListViewModel>();
            ViewModels.Add(viewModel);
        }

        public WatchListCollectionViewModel(List<WatchListViewModel> viewModels)
        {
            ViewModels = new ObservableCollection<WatchListViewModel>();
            foreach(var vm in viewModels)
            {
                ViewModels.Add(vm);
            }
        }

        public async Task<bool> InitializeAsync(INavigation navigation)
        {
            // The handler builds a details page for the sending cell's account, identifier and
            // type. It pushes the page first and only then awaits its InitializeAsync, so the page
            // appears before its data has loaded.
            MessagingCenter.Subscribe<WatchListCellViewModel>(this, "Show", async (sender) => {
                var vdpage = new VariableDetails.Page.VariableDetailsPage(new VariableDetails.ViewModel.VariableViewModel(new VariableDetails.Dependencies.VariableDetailsProvider(sender.Source, sender.Identifier, sender.VariableType)));
                await navigation.PushAsync(vdpage);
                await vdpage.InitializeAsync();
            });
            foreach (var vm in ViewModels)
            {
                // Each list is awaited in order, so a slow provider delays the lists after it.
                await vm.InitializeView(navigation);
            }
            return true;
        }

        public void Dispose()
        {
            // This removes the subscription made in InitializeAsync, so cells no longer open pages
            // through this collection.
            MessagingCenter.Unsubscribe<WatchListCellViewModel>(this, "Show");
            foreach (var vm in ViewModels)
            {
                vm.Dispose();
            }
        }
    }
}
