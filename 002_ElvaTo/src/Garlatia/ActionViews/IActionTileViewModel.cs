using System.Collections.Generic;
using System.Threading.Tasks;
using Net.Shared.Property;
using ElvaTo.WebServices.GeoServices.Models;
using ElvaTo.WebServices.RealTimeData.Models;
using Xamarin.Forms;

namespace ElvaTo.Garlatia.ActionViews
{
    /// <summary>
    /// One action tile: its size in grid cells, its kind and what a tap does.
    /// </summary>
    public interface IActionTileViewModel
    {
        string TileError { get; set; }
        int Order { get; }
        ActionTileTypes TileType { get; }
        ValueProperty<int> TileWidth { get; }
        ValueProperty<int> TileHeight { get; }

        Task OnClick(INavigation navigation);
    }

    /// <summary>
    /// A tile fed with live variable values.
    /// </summary>
    public interface IActionTileVariableViewModel : IActionTileViewModel
    {
        IList<string> Variables { get; }

        void UpdateVariables(IEnumerable<PollingVariableValue> variables);
    }

    /// <summary>
    /// A tile view; its size is counted in grid cells.
    /// </summary>
    public interface IActionTileView
    {
        int TileWidth { get; }
        int TileHeight { get; }
    }

    /// <summary>
    /// Builds tile view models from metadata and views from view models.
    /// </summary>
    public interface IActionTilesFactory
    {
        void Reset();
        IActionTileView GenerateView(IActionTileViewModel tile);
        IActionTileViewModel GenerateViewModel(object metadata);
    }
}
