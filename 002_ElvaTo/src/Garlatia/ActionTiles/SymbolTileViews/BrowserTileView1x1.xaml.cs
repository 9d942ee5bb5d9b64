/*
 * Code-behind for the compiled XAML view BrowserTileView1x1, another BrowserTileViewBase subclass.
 */
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia.ActionTiles.SymbolTileViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserTileView1x1 : BrowserTileViewBase
    {
        public BrowserTileView1x1()
        {
            // Loads the XAML-declared element tree when the view is constructed.
            InitializeComponent();
        }
    }
}
