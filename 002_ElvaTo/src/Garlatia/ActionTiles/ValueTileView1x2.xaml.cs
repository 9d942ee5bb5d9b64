/*
 * Loads the tile's compiled XAML layout, then passes its image view to the shared base class.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia.ActionTiles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ValueTileView1x2 : ValueTileViews.ValueTileViewBase
	{
		public ValueTileView1x2 ()
		{
			InitializeComponent ();
			// Must follow InitializeComponent, which is what assigns the XAML-named imageView
			// field.
			this.InitializeBase(imageView);
		}
	}
}
