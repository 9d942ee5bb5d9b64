/*
 * Shows a searchable, paged list from the component's Source, and swaps in an empty-state grid
 * when the list has nothing to show. InitComponentAsync sets up the list, search bar, pagination
 * bar and empty text and image once. The search and page handlers then write the new search text
 * or page index back to Source, read DisplayedItems again and call CheckEmpty.
 */
using ElvaTo.Messaging.Views.UI.Components.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListCollectionComponentView : ComponentViewBase
    {
        /// <summary>
        /// Returns null when the base context is some other type.
        /// </summary>
        protected new ListCollectionComponent Context
        {
            get { return base.Context as ListCollectionComponent; }
        }

        public ListCollectionComponentView()
        {
            InitializeComponent();
        }

        protected override async Task InitComponentAsync()
        {
            listView.ItemsSource = Context.Source.DisplayedItems;
            searchBar.IsVisible = Context.AllowSearching;
            paginationBar.PageCount = Context.Source.PagesCount;
            // The bar is only shown when there is more than one page, so a single page hides it.
            paginationBar.IsVisible = Context.Source.PagesCount > 1;
            CheckEmpty();
            emptyTextView.Text = Context.EmptyText;
            emptyTextView.IsVisible = !String.IsNullOrWhiteSpace(Context.EmptyText);
            await Context.LoadImage(emptyImageView, Context.EmptyImage, 512, 512);
        }

        private void CheckEmpty()
        {
            // With no empty text or image set, the list stays visible even when it has zero items.
            // Otherwise it shows only when DisplayedItems has at least one item.
            listView.IsVisible =
                (String.IsNullOrWhiteSpace(Context.EmptyImage)
                && String.IsNullOrWhiteSpace(Context.EmptyText))
                || Context.Source.DisplayedItems.Count > 0;
            emptyGrid.IsVisible = !listView.IsVisible;
        }


        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selection is cleared at once, so no row stays selected.
            listView.SelectedItem = null;
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            Context.Source.SearchText = (sender as SearchBar)?.Text;
            // A new search changes the item count, so paging goes back to the first page before
            // the bar's page count is read again.
            Context.Source.PageIndex = 0;
            paginationBar.PageCount = Context.Source.PagesCount;
            paginationBar.PageIndex = 0;
            paginationBar.IsVisible = Context.Source.PagesCount > 1;
            listView.ItemsSource = Context.Source.DisplayedItems;
            this.CheckEmpty();
        }

        private void paginationBar_PageChanged(object sender, int e)
        {
            // e is the page index picked on the pagination bar.
            Context.Source.PageIndex = e;
            listView.ItemsSource = Context.Source.DisplayedItems;
            this.CheckEmpty();
        }
    }
}
