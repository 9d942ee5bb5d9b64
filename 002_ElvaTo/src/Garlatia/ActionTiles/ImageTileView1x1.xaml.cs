/*
 * Code-behind for a second XAML-compiled image tile, wired to the base the same way.
 */
using ElvaTo.Garlatia.ActionTiles.ImageTileViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia.ActionTiles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageTileView1x1 : ImageTileViewBase
    {
        public ImageTileView1x1()
        {
            InitializeComponent();

            // Needs imageView, which InitializeComponent assigns first.
            this.InitializeBase(this.imageView);
        }
    }
}
