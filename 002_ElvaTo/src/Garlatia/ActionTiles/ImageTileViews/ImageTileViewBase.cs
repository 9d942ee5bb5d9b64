using System;
using ElvaTo.CustomControls;
using Xamarin.Forms;

namespace ElvaTo.Garlatia.ActionTiles.ImageTileViews
{
    /// <summary>
    /// Tile layout whose picture shows the view model's downloaded tile image.
    /// </summary>
    public class ImageTileViewBase : Grid, IDisposable
    {
        DrabeLia _image;

        protected void InitializeBase(DrabeLia image)
        {
            _image = image;
            image.SetBinding(DrabeLia.SourceProperty, "TileImageSource.Value");
        }

        public void Dispose() => _image?.Dispose();
    }
}
