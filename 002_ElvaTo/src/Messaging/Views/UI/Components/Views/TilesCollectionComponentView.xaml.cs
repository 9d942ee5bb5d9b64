/*
 * Shows a tile collection component's items as tiles in a grid, with an optional search bar and an
 * empty-state image and text. FillTiles brings the grid's children in line with the source's
 * displayed items, then ArrangeTiles places them row by row. ArrangeTiles also reruns on each grid
 * size change, and searching refills the grid. Context must already hold a
 * TilesCollectionComponent when these run.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TilesCollectionComponentView : ComponentViewBase
    {
        double tileWidth = 150;

        protected Models.TilesCollectionComponent Context
        {
            get { return BindingContext as Models.TilesCollectionComponent; }
        }

        public TilesCollectionComponentView()
        {
            InitializeComponent();
            tilesView.SizeChanged += TilesView_SizeChanged;
        }

        void TilesView_SizeChanged(object sender, System.EventArgs e)
        {
            ArrangeTiles();
        }

        protected override async System.Threading.Tasks.Task InitComponentAsync()
        {
            FillTiles();
            searchBar.IsVisible = Context.AllowSearching;
            emptyTextView.Text = Context.EmptyText;
            emptyTextView.IsVisible = !string.IsNullOrWhiteSpace(Context.EmptyText);
            await Context.LoadImage(emptyImageView, Context.EmptyImage, 512, 512, default(System.Threading.CancellationToken?));

        }

        void ArrangeTiles()
        {
            int cols = Context.ColumnsCount;
            if (cols == 0)
            {
                // With ColumnsCount 0, tries 2 to 10 columns and keeps the first count giving a
                // width under 250. For width 1000, no padding and spacing 10: 2 gives 485, 3 gives
                // 316 and 4 gives 232, so 4 columns are used. If none qualifies, the loop leaves
                // cols at 11.
                for (cols = 2; cols < 11; cols++)
                {
                    tileWidth = System.Math.Floor((System.Math.Floor(tilesView.Width) - tilesView.Padding.HorizontalThickness
                    - (tilesView.ColumnSpacing * (cols - 1))) / cols - 10);
                    if (tileWidth < 250)
                        break;
                }
            }
            else
            {
                tileWidth = System.Math.Floor((System.Math.Floor(tilesView.Width) - tilesView.Padding.HorizontalThickness
                - (tilesView.ColumnSpacing * (cols - 1))) / cols - 10);
            }
            // Columns are added or dropped from the front until exactly cols remain.
            while (tilesView.ColumnDefinitions.Count < cols)
                tilesView.ColumnDefinitions.Add(new ColumnDefinition());
            while (tilesView.ColumnDefinitions.Count > cols)
                tilesView.ColumnDefinitions.RemoveAt(0);
            int maxRow = 0;
            int row = 0, col = 0;
            // Fills left to right and wraps when col reaches the column count, adding rows as
            // needed; 5 children in 2 columns land in rows 0, 0, 1, 1, 2.
            foreach (var child in tilesView.Children)
            {
                while (tilesView.RowDefinitions.Count <= row)
                    tilesView.RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(child, row);
                Grid.SetColumn(child, col);
                if (maxRow < row) maxRow = row;
                col++;
                if (col >= tilesView.ColumnDefinitions.Count)
                {
                    col = 0;
                    row++;
                }
            }
            // Trims rows to maxRow + 1; with no children one row remains.
            while (tilesView.RowDefinitions.Count > maxRow + 1)
                tilesView.RowDefinitions.RemoveAt(0);
        }

        private void FillTiles()
        {
            // Iterates a copy because children are removed inside the loop.
            foreach (View view in tilesView.Children.ToList())
            {
                if (!Context.Source.DisplayedItems.Contains(view.BindingContext))
                {
                    tilesView.Children.Remove(view);
                }
            }
            foreach (DataSources.ListItem item in Context.Source.DisplayedItems)
            {
                // Tiles are matched to items by reference on BindingContext, so each displayed
                // item gets at most one tile.
                if (!tilesView.Children.Any((v) => v.BindingContext == item))
                {
                    // ImageHeight is 130 below 3 columns, 92 for 3 or 4, and 64 for 5 or more;
                    // ColumnsCount 0 gives 130.
                    tilesView.Children.Add(new BasicTileView()
                    {
                        BindingContext = item,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        ImageHeight = (Context.ColumnsCount < 3 ? 130 : (Context.ColumnsCount < 5 ? 92 : 64)),
                    });
                }
            }
            // The empty grid replaces the tiles only when empty-state content is set and no items
            // are displayed.
            tilesView.IsVisible = ((string.IsNullOrWhiteSpace(Context.EmptyImage) && string.IsNullOrWhiteSpace(Context.EmptyText)) ||
                Context.Source.DisplayedItems.Count > 0);
            emptyGrid.IsVisible = !tilesView.IsVisible;
            ArrangeTiles();
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A sender that is not a SearchBar sets SearchText to null.
            Context.Source.SearchText = (sender as SearchBar)?.Text;
            FillTiles();
        }
    }
}
