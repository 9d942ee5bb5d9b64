/*
 * Builds a 2x3 image tile from compiled XAML and hands its image to the base setup.
 */
using ElvaTo.Garlatia.ActionTiles.ImageTileViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia.ActionTiles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageTileView2x3 : ImageTileViewBase
    {
        public ImageTileView2x3()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns imageView from the XAML.
            InitializeBase(imageView);
        }
    }
}
