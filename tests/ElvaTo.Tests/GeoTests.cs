/*
 * Checks the location features against tags the fixture's server knows. Tags are injected through
 * GarlatiaEnvironment.ScheduleTagsDetected, and the shown Garlatia page is read by walking its
 * named views down to its action tiles. The tests cover tiles with live values and the actions
 * they run, and the settings pages with their adapters, tag lists and scanner. They also cover
 * attaching, replacing and detaching a location's tag on the deployment page, with each change
 * confirmed through GeoLocationWebClient, and the tag tracking that ServerHost records. Every test
 * ends in Forget so no detected tag or location carries into the next one, and the tracking test
 * also restores the beacon expiration settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo.ApplicationMenu;
using ElvaTo.Core.AppConfiguration;
using ElvaTo.Garlatia;
using ElvaTo.Garlatia.ActionTiles;
using ElvaTo.Garlatia.ActionViews;
using ElvaTo.Garlatia.Dependencies;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Lib.Droid.Dependencies;
using ElvaTo.Lib.Droid.Helpers.BLE;
using ElvaTo.Messaging.Pages;
using ElvaTo.Messaging.Views.UI;
using ElvaTo.Models;
using ElvaTo.VariableDetails.Page;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using ElvaTo.WebServices.GeoServices.Models;
using Net.Shared;
using Server;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using Xunit;
using static ElvaTo.Tests.AppFixture;

namespace ElvaTo.Tests
{
    /// <summary>
    /// Geo features: tags detected near the phone resolve to a location whose action tiles show and
    /// run; the environment and adapters pages; tag deployment; tracking.
    /// </summary>
    [Collection("App")]
    public class GeoTests
    {
        /// <summary>
        /// These are physical tag ids that the server maps to locations.
        /// </summary>
        private const string PumpNfc = "04A1B2C3D4", ControlRoomQr = "QR-CONTROL-ROOM";
        private readonly AppFixture _app;

        public GeoTests(AppFixture app)
        {
            _app = app;
        }

        private static GarlatiaEnvironment Environment => Kernel.Get<GarlatiaEnvironment>();
        private static IGarlatiaStorage Storage => Kernel.Get<IGarlatiaStorage>();
        /// <summary>
        /// Nav is null when the main page is not the multi-server menu or its detail is not a
        /// NavigationPage, so callers use null checks while pages change.
        /// </summary>
        private static NavigationPage Nav => (Xamarin.Forms.Application.Current.MainPage as MenuPageMultiservers)?.Detail as NavigationPage;

        /// <summary>
        /// The action tiles the shown Garlatia page has laid out, by their titles.
        /// </summary>
        private static Dictionary<string, ActionTile> Tiles() =>
            ((Nav?.RootPage as GarlatiaPage)?.FindByName<MessagesGarlatiaView>("locationView")?.FindByName<TilesMessageView>("tilesFrame")
                ?.FindByName<LocationView>("locationView")?.FindByName<Grid>("ActionsGrid")?.Children.OfType<ActionTile>() ?? Enumerable.Empty<ActionTile>())
            .ToDictionary(t => ((ActionTileViewModelBase)t.BindingContext).DisplayName.Value);

        /// <summary>
        /// Returns null when no tile has the title. Any missing view in the Tiles chain yields no
        /// tiles at all, so waits can poll before the page is built.
        /// </summary>
        private static ActionTileViewModelBase Tile(string title) => Tiles().TryGetValue(title, out var t) ? (ActionTileViewModelBase)t.BindingContext : null;

        /// <summary>
        /// Fires the tile's first gesture recognizer, as a tap on it would.
        /// </summary>
        private static Task Tap(string title) => OnMain(() => ((TapGestureRecognizer)Tiles()[title].GestureRecognizers[0]).SendTapped(Tiles()[title]));

        private Task Write(string variable, object value) => _app.Write(variable, value);

        /// <summary>
        /// Forgets the detected tags, as when they expire, and waits until the server's locations go.
        /// </summary>
        private static async Task Forget()
        {
            // Clearing the tags stands in for their expiry; the wait then covers the storage
            // dropping the server's locations.
            Environment.Tags.Clear();
            await WaitFor(() => !Storage.Locations.Any(), "no location");
        }

        [Fact]
        public async Task ADetectedTagShowsItsLocationTilesWithLiveValuesAndTheTilesRunTheirActions()
        {
            // The pump is set stopped first, so the tap below must change its value.
            await Write("Plant.Line1.Pump1Run", false);
            try
            {
                Environment.ScheduleTagsDetected(new NfcModel(PumpNfc));
                // The wait needs the temperature text, all four tiles and the trend tile's image
                // together, because they arrive separately.
                await WaitFor(() => Tile("Line 1 temperature")?.VariableValue.Value as string == "21.5 °C"
                    && Tiles().Count == 4 && Tile("Temperature trend").TileImageSource.Value != null, "tiles of line 1");
                Assert.Equal("Line 1", Tile("Line 1 variables").VariableValue.Value);

                // A server action: the pump starts, and its tile shows the new value.
                var pump = Tile("Start or stop pump 1");
                // The values are compared only for inequality, so the test does not depend on how
                // the tile formats the pump state.
                var stopped = pump.VariableValue.Value;
                await Tap("Start or stop pump 1");
                await WaitFor(() => !Equals(pump.VariableValue.Value, stopped), "pump started");

                // A page: the variable's details.
                await Tap("Line 1 temperature");
                await WaitFor(() => Nav.CurrentPage is VariableDetailsPage, "details");
                await OnMain(() => Nav.PopAsync());

                // The newest scan wins: the control room with its symbol tile.
                Environment.ScheduleTagsDetected(new QrCodeModel(ControlRoomQr));
                // The symbol tile is recognised by its view content being a BrowserTileView.
                await WaitFor(() => Tiles().ContainsKey("Plant overview") && Tiles()["Plant overview"].ViewContent is BrowserTileView, "control room");

                // Once the tags have expired, no tile of the lost location stays.
                await Forget();
                await WaitFor(() => Tiles().Count == 0, "no tile");
            }
            finally
            {
                // Forget runs again in finally, so a failing step leaves no tags behind for the
                // next test.
                await Forget();
            }
        }

        [Fact]
        public async Task TheSettingsPagesListTheDetectedTagsAndTheAdaptersOff()
        {
            // The unknown QR code is detected alongside the known NFC tag, so the two lists on the
            // environment page differ.
            Environment.ScheduleTagsDetected(new NfcModel(PumpNfc), new QrCodeModel("QR-UNKNOWN"));
            await WaitFor(() => Environment.Tags.Values.Any(t => t.IsKnown), "known tag");
            var settings = await OnMain(async () =>
            {
                var page = new GarlatiaSettingsPage();
                await Nav.PushAsync(page);
                return page;
            });
            try
            {
                var adapters = (AdaptersPage)settings.Children[0];
                var environment = (EnvironmentPage)settings.Children[1];
                Assert.Equal(5, adapters.FindByName<TableSection>("tableSection").Count);
                // The adapters page lists five rows, and none of the available adapters is
                // enabled.
                Assert.All(new AdapterManager().GetAvailableAdapters(), a => Assert.False(a.Enabled.Value, a.Name));

                // Known tags only, then every tag.
                await OnMain(() => settings.CurrentPage = environment);
                IEnumerable<TemporaryObject> Listed() => (IEnumerable<TemporaryObject>)environment.FindByName<ListView>("TagsView").ItemsSource;
                Assert.Equal(new[] { "NFC tag on pump 1" }, Listed().Select(t => t.DisplayName.Value));
                // The last toolbar item switches the list to every detected tag. The names are
                // sorted before comparing, because the listing order is not fixed.
                await OnMain(() => ((IMenuItemController)environment.ToolbarItems.Last()).Activate());
                Assert.Equal(new[] { "NFC tag on pump 1", "QR-UNKNOWN" }, Listed().Select(t => t.DisplayName.Value).OrderBy(n => n));

                // The QR item opens the scanner, which scans while it is shown.
                await OnMain(() => ((IMenuItemController)environment.ToolbarItems.First()).Activate());
                await WaitFor(() => Nav.CurrentPage is QRScannerPage, "scanner");
                var scan = Nav.CurrentPage.FindByName<ZXingScannerView>("scanView");
                Assert.True(scan.IsScanning);
                await OnMain(() => Nav.PopAsync());
                // Popping the scanner page must stop scanning.
                Assert.False(scan.IsScanning);
            }
            finally
            {
                // Pops the settings page pushed above, before the tags are forgotten.
                await OnMain(() => Nav.PopAsync());
                await Forget();
            }
        }

        /// <summary>
        /// The locations the server gives for a tag with this physical id alone.
        /// </summary>
        private async Task<string[]> LocationsOf(string physicalId) =>
            (await new GeoLocationWebClient(_app.DefaultAccount.Authenticator, _app.DefaultAccount.RegistryService)
                .GetActions(new GarlatiaEnvironmentModel(new[] { new QrCodeModel(physicalId) }), default)).Select(l => l.FullName).ToArray();

        /// <summary>
        /// Picks the tag with this physical id on the tag selection page the action opens.
        /// </summary>
        private static async Task Pick(System.Action open, string physicalId)
        {
            // The action runs on the main thread and must open SelectTagPage, where the tag is
            // chosen by its physical id.
            await OnMain(open);
            await WaitFor(() => Nav.CurrentPage is SelectTagPage, "tag selection");
            await OnMain(() =>
            {
                var list = Nav.CurrentPage.FindByName<ListView>("TagsView");
                list.SelectedItem = ((IEnumerable<TemporaryObject>)list.ItemsSource).Single(t => t.PhysicalID == physicalId);
            });
            // Setting SelectedItem closes the selection page, and this wait shows that the pick
            // was taken.
            await WaitFor(() => !(Nav.CurrentPage is SelectTagPage), "tag picked");
        }

        [Fact]
        public async Task DeploymentAttachesReplacesAndDetachesALocationsTags()
        {
            Environment.ScheduleTagsDetected(new NfcModel(PumpNfc), new QrCodeModel("QR-NEW-1"), new QrCodeModel("QR-NEW-2"));
            // The wait needs a toolbar item as well as the location label, because the item only
            // appears when commissioning is allowed.
            await WaitFor(() => Nav?.RootPage is GarlatiaPage p && p.FindByName<Label>("LocationLabel").Text == "PRODUCTION LINE 1" && p.ToolbarItems.Any(),
                "line 1, commissioning allowed");
            var page = (GarlatiaPage)Nav.RootPage;
            await OnMain(() => ((IMenuItemController)page.ToolbarItems.Single()).Activate());
            // Deployment starts with two tags on the location.
            await WaitFor(() => Nav.CurrentPage is DeploymentPage d && d.GeoTags?.Count == 2, "deployment");
            var deployment = (DeploymentPage)Nav.CurrentPage;
            TemporaryObject Row() => deployment.GeoTags.FirstOrDefault(t => t.Name == "Plant_Line1");
            try
            {
                // QR-NEW-1 must have no location before it is attached.
                Assert.Empty(await LocationsOf("QR-NEW-1"));
                await Pick(() => deployment.AddGeotagCommand.Execute(null), "QR-NEW-1");
                await WaitFor(() => Row()?.PhysicalID == "QR-NEW-1", "tag attached");
                Assert.Equal(new[] { "Plant.Line1" }, await LocationsOf("QR-NEW-1"));

                // Replacing moves the location from QR-NEW-1 to QR-NEW-2, as the two lookups that
                // follow show.
                await Pick(() => deployment.ReplaceGeotagCommand.Execute(Row()), "QR-NEW-2");
                await WaitFor(() => Row()?.PhysicalID == "QR-NEW-2", "tag replaced");
                Assert.Empty(await LocationsOf("QR-NEW-1"));
                Assert.Equal(new[] { "Plant.Line1" }, await LocationsOf("QR-NEW-2"));

                await Answering(true, () => { deployment.DeleteGeotagCommand.Execute(Row()); return Task.CompletedTask; });
                await WaitFor(() => Row() == null, "tag detached");
                Assert.Empty(await LocationsOf("QR-NEW-2"));
            }
            finally
            {
                // Pops the deployment page before forgetting the tags.
                await OnMain(() => Nav.PopAsync());
                await Forget();
            }
        }

        /// <summary>
        /// Returns null until anything is tracked for "operator", which lets the waits tell
        /// "nothing sent yet" apart from an empty list.
        /// </summary>
        private static string[] Tracked() => ServerHost.Tracked.TryGetValue("operator", out var tags) ? tags.AsArray().Select(t => (string)t["physicalID"]).ToArray() : null;

        [Fact]
        public async Task TrackingSendsTheDetectedTagsUntilABeaconExpiresAfterItsConfiguredPeriod()
        {
            // Both expiration settings are kept so that finally can restore them for other tests.
            var (useDefault, period) = (Config.UseDefaultExpirationPeriod, Config.ExpirationPeriodBeacons);
            try
            {
                Environment.ScheduleTagsDetected(new BeaconModel("b1:00:00:00:00:01") { Distance = 2 });
                await WaitFor(() => Tracked()?.SequenceEqual(new[] { "b1:00:00:00:00:01" }) == true, "beacon tracked");

                // Turning off the default period and setting the beacon period to 1 lets the
                // beacon expire. The tracked list for "operator" then comes back empty.
                Config.UseDefaultExpirationPeriod = false;
                Config.ExpirationPeriodBeacons = 1;
                await WaitFor(() => Tracked()?.Length == 0, "beacon expired");
            }
            finally
            {
                (Config.UseDefaultExpirationPeriod, Config.ExpirationPeriodBeacons) = (useDefault, period);
                // Forget clears any tags left after the expiration settings are restored.
                await Forget();
            }
        }
    }
}
