namespace ElvaTo.Garlatia.ActionTiles.ValueTileViews
{
    /// <summary>
    /// Value tile layout; its optional picture behaves as in an image tile.
    /// </summary>
    public class ValueTileViewBase : ImageTileViews.ImageTileViewBase
    {
    }
}
