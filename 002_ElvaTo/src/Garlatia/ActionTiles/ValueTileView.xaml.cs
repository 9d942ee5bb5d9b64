/*
 * Builds a XAML-compiled tile view, then passes its image view to the base class for setup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia.ActionTiles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValueTileView : ValueTileViews.ValueTileViewBase
	{


        public ValueTileView()
		{
			InitializeComponent ();

            // Must run after InitializeComponent, which assigns imageView from the XAML.
            InitializeBase(imageView);
		}

    }
}
