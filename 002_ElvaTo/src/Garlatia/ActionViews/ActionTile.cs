using System;
using Net.Shared.Helpers;
using Xamarin.Forms;

namespace ElvaTo.Garlatia.ActionViews
{
    /// <summary>
    /// Grid cell holding one tile view: binds it to its view model, takes the model's size and runs
    /// its action on tap. With ownsTile the view model is disposed with the cell.
    /// </summary>
    public class ActionTile : ContentView, IActionTileView, IDisposable
    {
        readonly IActionTileViewModel _tile;
        readonly bool _ownsTile;

        public ActionTile(IActionTileViewModel tile, bool ownsTile)
        {
            _tile = tile;
            _ownsTile = ownsTile;
            BindingContext = tile;
            this.SetBinding(BackgroundColorProperty, "Background.Value");
            this.SetBinding(OpacityProperty, "Opacity.Value");
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => _tile?.OnClick(Navigation).SafeRun();
            GestureRecognizers.Add(tap);
        }

        public View ViewContent { get => Content; set => Content = value; }

        public int TileWidth => _tile?.TileWidth.Value ?? 2;
        public int TileHeight => _tile?.TileHeight.Value ?? 2;

        public void Dispose()
        {
            (Content as IDisposable)?.Dispose();
            if (_ownsTile)
                (_tile as IDisposable)?.Dispose();
        }
    }
}
