/*
 * Grid-based action tile whose layout is loaded from its compiled XAML.
 */
using ElvaTo.Garlatia.ActionViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia.ActionTiles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ErrorTileView1x1 : Grid, IActionTileView
	{
		public ErrorTileView1x1 ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Constant one-by-one tile size for IActionTileView.
		/// </summary>
		public int TileWidth => 1;
		public int TileHeight => 1;
	}
}
