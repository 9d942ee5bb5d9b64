/*
 * Builds one titled ContentPage per item view model in the collection, each hosting a
 * WatchListContentView bound to that item. The back button first leaves selection mode on the
 * shown item, and Dispose releases the pages and the collection view model.
 */
using ElvaTo.WatchList.View;
using ElvaTo.WatchList.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Resx = ElvaTo.Resources.AppResources;

namespace ElvaTo.WatchList.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WatchListPage
    {
        private readonly WatchListCollectionViewModel _viewModel;

        public WatchListPage(WatchListCollectionViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;

            foreach (var vm in viewModel.ViewModels)
            {
                // The title is copied once from Alias.Value, so a later alias change does not
                // retitle the page.
                this.Children.Add(new ContentPage
                {
                    Title = vm.Alias.Value,
                    Content = new WatchListContentView
                    {
                        BindingContext = vm
                    },
                });
            }
        }

        public override void Dispose()
        {
            this.Children.Clear();
            _viewModel?.Dispose();
            base.Dispose();
        }

        public override bool CancelBackButton()
        {
            // Only a shown ContentPage whose content is bound to a WatchListViewModel in selection
            // mode consumes the press; any other page returns false.
            if ((CurrentPage as ContentPage)?.Content?.BindingContext is WatchListViewModel viewModel
                && viewModel.SelectionMode.Value)
            {
                viewModel.ExitSelectionMode();

                return true;
            }

            return false;
        }
    }
}
