/*
 * Code-behind for a compiled XAML tile view that derives from BrowserTileViewBase.
 */
using ElvaTo.Garlatia.ActionTiles.SymbolTileViews;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia.ActionTiles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserTileView : BrowserTileViewBase
    {
        public BrowserTileView()
        {
            // Builds the elements declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
