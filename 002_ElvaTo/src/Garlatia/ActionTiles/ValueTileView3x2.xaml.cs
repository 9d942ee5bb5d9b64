/*
 * Builds a 3x2 value tile by loading its compiled XAML, then passing the image element to the
 * shared base setup.
 */
using Xamarin.Forms;

namespace ElvaTo.Garlatia.ActionTiles
{
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ValueTileView3x2 : ElvaTo.Garlatia.ActionTiles.ValueTileViews.ValueTileViewBase
    {
        public ValueTileView3x2()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, which assigns the XAML-named imageView field;
            // called earlier, it would pass null.
            this.InitializeBase(this.imageView);

        }
    }
}
