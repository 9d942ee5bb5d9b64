/*
 * Shows a paged, optionally searchable check list from the bound component, and switches to an
 * empty-state grid when the list has nothing to show. On init, settings from the component and its
 * Source go to the list, search bar and pagination bar. Search and page changes are written into
 * Source, and DisplayedItems is then read back; CheckEmpty runs after each refresh.
 */
using ElvaTo.Messaging.Views.UI.Components.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckListCollectionComponentView : ComponentViewBase
    {
        /// <summary>
        /// Hides the base Context; it is null when BindingContext is another type, and every method
        /// here dereferences it.
        /// </summary>
        protected new CheckListCollectionComponent Context => BindingContext as CheckListCollectionComponent;

        public CheckListCollectionComponentView()
        {
            this.InitializeComponent();
        }

        protected override async Task InitComponentAsync()
        {
            listView.ItemsSource = Context.Source.DisplayedItems;
            listView.IsEnabled = !Context.Readonly;
            searchBar.IsVisible = Context.AllowSearching;
            paginationBar.PageCount = Context.Source.PagesCount;
            paginationBar.IsVisible = Context.Source.PagesCount > 1;
            CheckEmpty();
            emptyTextView.Text = Context.EmptyText;
            emptyTextView.IsVisible = !string.IsNullOrWhiteSpace(Context.EmptyText);
            await Context.LoadImage(emptyImageView, Context.EmptyImage, 512, 512);
        }

        private void CheckEmpty()
        {
            // The list stays visible with zero items when no empty image or text is set. With
            // EmptyText set and zero items, emptyGrid shows instead.
            listView.IsVisible = ( string.IsNullOrWhiteSpace(Context.EmptyImage) && string.IsNullOrWhiteSpace(Context.EmptyText) ) || Context.Source.DisplayedItems.Count > 0;
            emptyGrid.IsVisible = !listView.IsVisible;
        }

        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection means no row stays selected.
            listView.SelectedItem = null;
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            Context.Source.SearchText = (sender as SearchBar)?.Text;
            // Goes back to the first page, since a filter can shrink the page count below the
            // current index.
            Context.Source.PageIndex = 0;
            paginationBar.PageCount = Context.Source.PagesCount;
            paginationBar.PageIndex = 0;
            paginationBar.IsVisible = Context.Source.PagesCount > 1;
            listView.ItemsSource = Context.Source.DisplayedItems;
            CheckEmpty();
        }

        private void paginationBar_PageChanged(object sender, int e)
        {
            Context.Source.PageIndex = e;
            listView.ItemsSource = Context.Source.DisplayedItems;
            CheckEmpty();
        }

    }
}
