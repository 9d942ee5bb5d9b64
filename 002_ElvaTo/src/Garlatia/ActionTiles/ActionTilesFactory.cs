/*
 * Builds tile view models from geo action metadata and chooses a concrete Xamarin.Forms view for
 * each tile by its type, width and height, wrapping the result in an ActionTile. A null tile, a
 * tile carrying an error, an unsupported type, or a Symbol tile past the limit all get an error
 * view. The count of Symbol tiles grows across GenerateView calls until Reset clears it.
 */
using ElvaTo.Garlatia.ActionViews;
using ElvaTo.WebServices.GeoServices.Models;
using Xamarin.Forms;
using ElvaTo.Helpers;
using ElvaTo.Resources;
using ElvaTo.Garlatia.ActionTiles.SymbolTileViews;

namespace ElvaTo.Garlatia.ActionTiles
{
    public class ActionTilesFactory : IActionTilesFactory
    {
        /// <summary>
        /// Maximum number of Symbol tiles given a browser view between Reset calls; the 21st and
        /// later Symbol tiles get an error view.
        /// </summary>
        const int BrowserTileViewLimit = 20;
        /// <summary>
        /// Counts every Symbol tile seen since construction or the last Reset, including those
        /// rejected for exceeding the limit.
        /// </summary>
        int browserTileViewCount;

        protected readonly ImageCacheManager _cacheManager;

        public ActionTilesFactory(ImageCacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }

        public void Reset()
        {
            browserTileViewCount = 0;
        }

        public virtual IActionTileView GenerateView(IActionTileViewModel tile)
        {
            View tileView = null;

            // A null tile is treated as 2x2, so it gets the full-size error view rather than the
            // 1x1 one.
            var tileWidth = tile != null ? tile.TileWidth.Value : 2;
            var tileHeight = tile != null ? tile.TileHeight.Value : 2;

            if (tile == null || !string.IsNullOrEmpty(tile.TileError))
            {
                tileView = tileWidth == 1 && tileHeight == 1
                    ? new ErrorTileView1x1()
                    : (View)new ErrorTileView();

            }
            else
            {
                switch (tile.TileType)
                {
                    case ActionTileTypes.Image:
                    case ActionTileTypes.BitImage:
                    case ActionTileTypes.RegisterImage:
                    case ActionTileTypes.OptionPicker:
                        // Only an exact 1x1 gets the compact view; both sides above 2 (e.g. 3x3)
                        // get the 2x3 view, and anything else, such as 2x3 or 4x2, gets the
                        // default image view.
                        if (tileWidth == 1 && tileHeight == 1)
                        {
                            tileView = new ImageTileView1x1();
                        }
                        else if (tileWidth > 2 && tileHeight > 2)
                        {
                            tileView = new ImageTileView2x3();
                        }
                        else
                        {
                            tileView = new ImageTileView();
                        }
                        break;

                    case ActionTileTypes.Symbol:
                        // The count is raised before the check, so with a limit of 20 the 21st
                        // Symbol tile is the first one rejected. Its message is written onto the
                        // tile model so TileError reflects the rejection.
                        browserTileViewCount++;
                        if (browserTileViewCount > BrowserTileViewLimit)
                        {
                            tile.TileError = string.Format(AppResources.ExceptionSymbolTilesLimit, BrowserTileViewLimit);
                            tileView = tileWidth == 1 && tileHeight == 1
                                ? new ErrorTileView1x1()
                                : (View)new ErrorTileView();
                        }
                        else if (tileWidth == 1 && tileHeight == 1)
                        {
                            tileView = new BrowserTileView1x1();
                        }
                        else if (tileWidth == 4 && tileHeight == 3) 
                        {
                            tileView = new BrowserTileView4x4();
                        }
                        else if (tileWidth == 4 && tileHeight == 4)
                        {
                            tileView = new BrowserTileView4x4();
                        }
                        else
                        {
                            tileView = new BrowserTileView();
                        }
                        break;

                    case ActionTileTypes.Value:
                    case ActionTileTypes.Text:
                        // Order matters: 1x1, 2x2 and 2x1 are matched first, then any remaining
                        // width of 1 or 2 (e.g. 1x3 or 2x3) uses the 1x2 view. Wider tiles use 3x1
                        // when the height is 1 and 3x2 otherwise (e.g. 4x4).
                        if (tileWidth == 1 && tileHeight == 1)
                        {
                            tileView = new ValueTileView1x1();
                        }
                        else if (tileWidth == 2 && tileHeight == 2)
                        {
                            tileView = new ValueTileView();
                        }
                        else if (tileWidth == 2 && tileHeight == 1)
                        {
                            tileView = new ValueTileView2x1();
                        }
                        else if (tileWidth == 1 || tileWidth == 2)
                        {
                            tileView = new ValueTileView1x2();
                        }
                        else if (tileHeight == 1)
                        {
                            tileView = new ValueTileView3x1();
                        }
                        else
                        {
                            tileView = new ValueTileView3x2();
                        }
                        break;
                    default:
                        // Unsupported types record an error on the model and fall back to an error
                        // view sized the same way as in the null case.
                        tile.TileError = AppResources.ExceptionUnsupportedTileType;
                        tileView = tileWidth == 1 && tileHeight == 1
                            ? new ErrorTileView1x1()
                            : (View)new ErrorTileView();
                        break;
                }
            }

            // The chosen view is paired with the tile model, which may be null when an error view
            // was chosen.
            return new ActionTile(tile, false)
            {
                ViewContent = tileView
            };
        }

        #region IActionTilesFactory implementation

        /// <summary>
        /// Any metadata that is not a GeoActionModel yields null, so callers must handle a missing
        /// view model; passing that null to GenerateView produces an error tile.
        /// </summary>
        public virtual IActionTileViewModel GenerateViewModel(object metadata)
        {
            if (!(metadata is GeoActionModel geoAction))
            {
                return null;
            }

            return new ActionTileViewModel(_cacheManager, geoAction);
        }

        #endregion
    }
}
