/*
 * Code-behind for a XAML view derived from ValueTileViewBase, with its markup compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.CustomControls;


namespace ElvaTo.Garlatia.ActionTiles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValueTileView1x1 : ElvaTo.Garlatia.ActionTiles.ValueTileViews.ValueTileViewBase
    {
        public ValueTileView1x1()
        {
            // Builds the elements declared in the XAML markup; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}
