/*
 * Code-behind for a XAML-compiled tile that passes its image element to the shared base.
 */
using ElvaTo.Garlatia.ActionTiles.ImageTileViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia.ActionTiles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageTileView : ImageTileViewBase
    {
        public ImageTileView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates imageView.
            this.InitializeBase(this.imageView);
        }
    }
}
