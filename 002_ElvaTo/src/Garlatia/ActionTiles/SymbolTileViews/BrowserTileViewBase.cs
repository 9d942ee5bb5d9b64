using Xamarin.Forms;

namespace ElvaTo.Garlatia.ActionTiles.SymbolTileViews
{
    /// <summary>
    /// Symbol tile layout: a non-interactive web view of the symbol.
    /// </summary>
    public class BrowserTileViewBase : Grid
    {
    }
}
