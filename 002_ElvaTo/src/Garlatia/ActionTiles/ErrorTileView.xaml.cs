/*
 * Code-behind for a XAML-compiled Grid that serves as an action tile.
 */
using ElvaTo.Garlatia.ActionViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia.ActionTiles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ErrorTileView : Grid, IActionTileView
    {
        public ErrorTileView()
		{
			InitializeComponent ();
        }

        /// <summary>
        /// Fixed one-by-one tile footprint, reported through IActionTileView.
        /// </summary>
        public int TileWidth => 1;
        public int TileHeight => 1;
    }
}
