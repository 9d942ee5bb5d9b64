/*
 * Presents one GeoActionModel as a tile: server, order, type and parameters are read straight from
 * the model, and the constructor copies its error and display name before building the view and
 * loading variables. Only Text tiles get extra work in UpdateView, which maps TextTileParameters
 * onto the tile's colours, title alignment, size and text and starts fetching the tile image from
 * the model's source server. A click passes the action and the navigation to ActionHelper.
 */
using System.Threading.Tasks;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Garlatia.Models;
using ElvaTo.Helpers;
using ElvaTo.Models;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using ElvaTo.WebServices.GeoServices.Models;
using Xamarin.Forms;

namespace ElvaTo.Garlatia.ActionTiles
{
    /// <summary>
    /// Tile of an action the GeoLocation service defined for a location; a tap runs the action
    /// through ActionHelper.
    /// </summary>
    public class ActionTileViewModel : ActionTileViewModelBase
    {
        readonly GeoActionModel _action;
        readonly ActionHelper _actionHelper = new ActionHelper();

        public override string TileError { get; set; }
        public override TaldaTec Server => _action.Source;
        public override int Order => _action.Order;
        public override ActionTileTypes TileType => _action.TileType;
        protected override CaseInsensitiveDictionary<string> ActionTileParameters => _action.ActionTileParameters;
        protected override string ActionDefaultImage => "ns.png";

        public ActionTileViewModel(ImageCacheManager cacheManager, GeoActionModel action) : base(cacheManager)
        {
            // Assigned first because UpdateView and LoadVariables reach the model through the
            // overrides above.
            _action = action;
            TileError = action.TileError;
            DisplayName.Value = action.DisplayName;
            UpdateView();
            LoadVariables();
        }

        public override void UpdateView()
        {
            base.UpdateView();
            // The base handles every kind but Text: a fixed text over an optional image.
            if (TileType != ActionTileTypes.Text)
                return;

            var parameters = new TextTileParameters(ActionTileParameters);
            Background.Value = SetBackgroundColor(parameters.Background);
            Background2.Value = SetBackgroundColor(parameters.Background2);
            Foreground.Value = SetForegroundColor(parameters.Foreground);
            // TileDisplayTitle 2 aligns to the end, 1 centres, and any other value aligns to the
            // start.
            DescriptionAlignment.Value = parameters.TileDisplayTitle == 2 ? LayoutOptions.End : parameters.TileDisplayTitle == 1 ? LayoutOptions.Center : LayoutOptions.Start;
            DisplayTitle.Value = parameters.TileDisplayTitle;
            TileWidth.Value = parameters.TileWidth;
            TileHeight.Value = parameters.TileHeight;
            VariableValue.Value = parameters.Text;
            LineBreak.Value = LineBreakMode.WordWrap;

            var client = new GeoLocationWebClient(Server.Authenticator, Server.RegistryService);
            // The requested image size scales with tile units, e.g. a 2 by 1 tile asks for 340 by
            // 150; UpdateView does not await the load.
            LoadImage(client.GetImage(_cacheManager, parameters.DefaultImage, parameters.TileWidth * 170, parameters.TileHeight * 150, Server.LifeToken), ActionDefaultImage).SafeRun();
        }

        public override Task OnClick(INavigation navigation) => _actionHelper.PerformAction(_action, navigation);
    }
}
