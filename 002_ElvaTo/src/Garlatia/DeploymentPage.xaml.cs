/*
 * Shows the tags attached to one geolocation and lets the user attach a tag, detach one, or swap a
 * tag's physical ID. Initialize stores the current location and rebuilds the list on the main
 * thread. A storage area change finds the location again by full name and re-initializes. An
 * environment change rebuilds the list from the event's snapshot. Add and replace open a
 * SelectTagPage and do their server work in its Selected handler. Delete asks for confirmation,
 * calls the server, then edits the local LocationTags and refreshes. Dispose removes the two
 * handlers the constructor subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaTo.CustomControls;
using ElvaTo.Models;
using ElvaTo.WebServices.GeoServices.Models;
using Xamarin.Forms;
using ElvaTo.CustomControls.Lists;
using ElvaTo.Garlatia.Dependencies;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Core;
using ElvaTo.Core.EventArg;
using ElvaTo.Helpers;
using ElvaTo.Resources;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.Garlatia
{
    public partial class DeploymentPage : RootPage
    {
        private readonly GarlatiaEnvironment _environment;
        private readonly IGarlatiaStorage _garlatiaStorage;
        /// <summary>
        /// Set when a null location arrives after a real one was shown, so the "no longer in zone"
        /// toast appears once; the next non-null location clears it.
        /// </summary>
        private bool errorShown;
        public Command AddGeotagCommand { get; private set; }
        public Command ReplaceGeotagCommand { get; private set; }

        public Command DeleteGeotagCommand { get; private set; }

        public GeoLocationModel Location { get; private set; }

        public List<TemporaryObject> GeoTags { get; private set; }

        public DeploymentPage()
        {
            // Either service may come back null; each event is subscribed only when its source
            // resolved, and Dispose repeats the same null checks before unsubscribing.
            _environment = Kernel.Get<GarlatiaEnvironment>(true);
            _garlatiaStorage = Kernel.Get<IGarlatiaStorage>(true);
            AddGeotagCommand = new Command(AddGeotagCommand_Execute);
            ReplaceGeotagCommand = new Command(ReplaceGeotagCommand_Execute);
            DeleteGeotagCommand = new Command(DeleteGeotagCommand_Execute);
            InitializeComponent();

            // The toolbar button runs AddGeotagCommand, and two icon files are passed to
            // SetOnAppTheme for the theme variants.
            ToolbarItems.Add(AppHexColors.SetOnAppTheme(new ToolbarItem
            {
                AutomationId = "ToolbarItem_AddGeoTag",
                Command = AddGeotagCommand,
                Text = AppResources.ButtonAddGeoTag
            }, MenuItem.IconImageSourceProperty, ImageSource.FromFile("plus.png"), ImageSource.FromFile("plus_dark.png")));

            if (_garlatiaStorage != null)
                _garlatiaStorage.AreasChanged += GarlatiaTrackerOnAreasChanged;

            if (_environment != null)
                _environment.Changed += GarlatiaEnvironment_Changed;
        }

        /// <summary>
        /// With a null location, the page keeps the previous Location and only toasts if a location
        /// was already set and no toast has been shown yet. A non-null location replaces Location
        /// and queues the list rebuild on the main thread. The queued work is not awaited, so it
        /// may still be pending when this returns.
        /// </summary>
        public async Task Initialize(GeoLocationModel location)
        {
            if (location == null)
            {
                if (Location == null || errorShown)
                    return;

                errorShown = true;
                Messager.Toast(AppResources.MessageUserIsNoLongerInZone);
                return;
            }
            
            Location = location;
            errorShown = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Title = location.Name;

                    // The environment is resolved again from Kernel here instead of using
                    // _environment, and only this host's server snapshot is used.
                    var env = Kernel.Get<GarlatiaEnvironment>(true).ServerSnapshot(
                        location.Source.Hostname);

                    // FillTagsList is lazy, so ToList runs it inside this try; an exception it
                    // throws is reported here rather than escaping.
                    geoTagsList.ItemsSource = GeoTags = FillTagsList(env).OrderBy(b => b.Name)
                        .ToList();
                    // The placeholder panel appears only when the location has no tags.
                    newTagPanel.IsVisible = GeoTags.Count == 0;
                }
                catch (Exception e)
                {
                    Messager.Error(e);
                }
            });
            
            await Task.Yield();
        }

        /// <summary>
        /// Finds the current location again by full name, ignoring case, in the refreshed storage.
        /// If it is gone, null is passed, which triggers the one-time "no longer in zone" toast in
        /// Initialize.
        /// </summary>
        private async void GarlatiaTrackerOnAreasChanged(bool forceUiUpdate)
        {
            if (Location == null)
                return;

            await Initialize(_garlatiaStorage.Locations.FirstOrDefault(x => string.Equals(x.FullName, Location.FullName, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Rebuilds the list from whatever environment the event carries. The rebuild is marshalled
        /// to the main thread because the event may be raised elsewhere.
        /// </summary>
        private void GarlatiaEnvironment_Changed(object sender, GarlatiaEnvironmentChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    geoTagsList.ItemsSource = GeoTags = FillTagsList(e.Environment).OrderBy(b => b.Name)
                        .ToList();
                    newTagPanel.IsVisible = GeoTags.Count == 0;
                }
                catch (Exception exception)
                {
                    Messager.Error(exception);
                }
            });
        }

        /// <summary>
        /// Reuses the environment-changed path with the global snapshot and a default first
        /// argument. This makes the list reflect local edits to LocationTags without a server round
        /// trip.
        /// </summary>
        private void Refresh()
        {
            GarlatiaEnvironment_Changed(null, new GarlatiaEnvironmentChangedEventArgs(default, _environment.GlobalSnapshot));
        }

        /// <summary>
        /// Yields one row per tag on the current location, in LocationTags order, or nothing when
        /// the location or its source is missing. Each tag name is matched, ignoring case, against
        /// the host's known tags. The known tag supplies the description, falling back to the tag
        /// name, and the physical ID, falling back to an "unknown" label. The env argument is used
        /// only for the log lines.
        /// </summary>
        private IEnumerable<TemporaryObject> FillTagsList(GarlatiaEnvironmentModel env)
        {
            if (Location?.Source == null)
                yield break;

            var knownTags = Singleton<GarlatiaKnownTagsStorage>.Instance
                .GetKnownTags(Location.Source.Hostname).ToList();
            Messager.LogInfo("[TAGSS]", $"Location tags: {string.Join("; ", Location.LocationTags?.Select(x => $"({x.TagName})") ?? Enumerable.Empty<string>())}");
            Messager.LogInfo("[TAGSS]", $"Visible tags: {string.Join("; ", env?.Tags?.Select(x => $"({x.Name}, {x.PhysicalID})") ?? Enumerable.Empty<string>())}");
            Messager.LogInfo("[TAGSS]", $"Known tags: {string.Join("; ", knownTags?.Select(x => $"({x.Name}, {x.PhysicalID})") ?? Enumerable.Empty<string>())}");
            // Iterates a copy, so adding to or removing from LocationTags cannot disturb this
            // enumeration.
            foreach (var tag in Location.LocationTags.ToList())
            {
                var sgTag = knownTags?.FirstOrDefault(x => string.Equals(x.Name, tag.TagName, StringComparison.OrdinalIgnoreCase));

                yield return new TemporaryObject
                {
                    Name = tag.TagName,
                    Description = string.IsNullOrEmpty(sgTag?.Description) ? tag.TagName : sgTag.Description,
                    PhysicalID = sgTag?.PhysicalID ?? AppResources.LabelUnknownPhysicalID
                };
            }
        }

        public override void Dispose()
        {
            if (_garlatiaStorage != null)
                _garlatiaStorage.AreasChanged -= GarlatiaTrackerOnAreasChanged;

            if (_environment != null)
                _environment.Changed -= GarlatiaEnvironment_Changed;

            base.Dispose();
        }

        /// <summary>
        /// Opens the picker for a new tag. The server work happens only when the picker raises
        /// Selected.
        /// </summary>
        private async void AddGeotagCommand_Execute(object obj)
        {
            try
            {
                // Ignores the tap while the status view is loading.
                if (statusView.IsLoading)
                    return;
                 
                // Thrown only to reach the catch below, which shows the message as an error.
                if (Location?.Source == null)
                    throw new NotImplementedException("Location is not defined");

                // Physical IDs already shown in the list are excluded from the picker.
                var selectTagPage = new SelectTagPage
                {
                    ExcludeIDs = GeoTags.Select(x => x.PhysicalID).ToList()
                };

                // Captured so the callback acts on the location that was open when the picker was
                // shown, even if Location changes meanwhile.
                var location = Location;
                selectTagPage.Selected += async (s, tag) =>
                {
                    try
                    {
                        if (string.IsNullOrEmpty(tag.PhysicalID))
                            throw new Exception(string.Format(AppResources.ExceptionNotNull, "Physical ID"));

                        // An unnamed tag is named after the location, e.g. full name "a.b" gives
                        // tag name "a_b".
                        if (string.IsNullOrEmpty(tag.Name))
                            tag.Name = location.FullName.Replace('.', '_');

                        var geoWebClient = new GeoLocationWebClient(location.Source.Authenticator, location.Source.RegistryService);
                        
                        // The geotag is registered on the server only when its physical ID,
                        // ignoring case, is not among the host's known tags. After registering,
                        // the cached geo configuration for this source is cleaned up.
                        if (!Singleton<GarlatiaKnownTagsStorage>.Instance
                            .GetKnownTags(location.Source.Hostname).ToList().Any(x => 
                            string.Equals(x.PhysicalID, tag.PhysicalID, StringComparison.OrdinalIgnoreCase)))
                        {
                            await geoWebClient.SetGeoTag(new GeoTagModel
                            {
                                Name = tag.Name,
                                PhysicalID = tag.PhysicalID,
                                RSSIMultiplier = 1
                            }, location.Source?.LifeToken ?? CancellationToken.None);

                            Singleton<ConfigurationLoader>.Instance
                                .GeoConfigurationLoader.Cleanup(location.Source);
                        }

                        // The location tag is added to the server before the local list, so
                        // LocationTags changes only if the server call succeeded.
                        var locationTag = new GeoLocationTagModel
                        {
                            TagName = tag.Name,
                            LocationFullName = location.FullName
                        };
                        await geoWebClient.AddLocationTag(locationTag, location.Source?.LifeToken ?? CancellationToken.None);
                        location.LocationTags.Add(locationTag);
                        Refresh();
                    }
                    catch (Exception e)
                    {
                        Messager.Error(AppResources.ExceptionCannotAddLocationTag, e.Message);
                    }
                };
                await Navigation.PushAsync(selectTagPage);
            }
            catch (Exception e)
            {
                Messager.Error(AppResources.ExceptionCannotAddLocationTag, e.Message);
            }
        }

        /// <summary>
        /// The confirmation is asked before the loading check, so the user may confirm and still
        /// have nothing happen while loading.
        /// </summary>
        private async void DeleteGeotagCommand_Execute(object obj)
        {
            try
            {
                TemporaryObject tag = obj as TemporaryObject;
                
                if (tag == null)
                    return;
                
                if (!await Messager.Question(AppResources.QuestionRemoveLocationTag))
                    return;
                
                if (statusView.IsLoading)
                    return;
                
                if (Location?.Source == null)
                    throw new NotImplementedException("Location is not defined");

                var location = Location;

                GeoLocationWebClient client = new GeoLocationWebClient(location.Source.Authenticator, location.Source.RegistryService);
                // Detaching works by tag name and full location name; the physical ID is not sent.
                await client.DeleteLocationTag(tag.Name, location.FullName, location.Source.LifeToken);

                // Removes every local entry with that name, ignoring case, so duplicates also
                // disappear.
                location.LocationTags.RemoveAll(x => string.Equals(x.TagName, tag.Name, StringComparison.OrdinalIgnoreCase));
                Refresh();
            }
            catch (Exception e)
            {
                Messager.Error(AppResources.ExceptionCannotRemoveLocationTag, e.Message);
            }
        }

        /// <summary>
        /// Only the server is changed here: the local LocationTags are not edited and Refresh is
        /// not called, so the list keeps the old physical ID until an environment or area change
        /// arrives.
        /// </summary>
        private async void ReplaceGeotagCommand_Execute(object obj)
        {
            try
            {
                if (statusView.IsLoading)
                    return;

                if (Location?.Source == null)
                    throw new NotImplementedException("Location is not defined");

                TemporaryObject oldTag = obj as TemporaryObject;
                if (oldTag == null)
                    return;

                var location = Location;

                // Current physical IDs, including the one being replaced, are excluded from the
                // picker.
                var selectTagPage = new SelectTagPage
                {
                    ExcludeIDs = GeoTags.Select(x => x.PhysicalID).ToList()
                };
                selectTagPage.Selected += async (s, tag) =>
                {
                    try
                    {
                        GeoLocationWebClient client = new GeoLocationWebClient(location.Source.Authenticator, location.Source.RegistryService);
                        await client.ReplaceTagPhysicalId(oldTag.PhysicalID, tag.PhysicalID, oldTag.Name, location.Source.LifeToken);
                        // The cached geo configuration for this source is cleaned up after the
                        // server accepts the new physical ID.
                        Singleton<ConfigurationLoader>.Instance.GeoConfigurationLoader.Cleanup(location.Source);
                        Messager.Toast(AppResources.MessageGeoTagWillBeReplaces);
                    }
                    catch (Exception e)
                    {
                        Messager.Error(AppResources.ExceptionCannotReplaceLocationTag, e.Message);
                    }
                };
                await Navigation.PushAsync(selectTagPage);
            }
            catch (Exception e)
            {
                Messager.Error(AppResources.ExceptionCannotReplaceLocationTag, e.Message);
            }
        }
        
        /// <summary>
        /// Shows an action sheet for the tapped cell and forwards its tag to the delete or replace
        /// command. Any other result, such as dismissing the sheet, does nothing.
        /// </summary>
        private async void GeoTagCell_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (statusView.IsLoading)
                    return;

                if (Location == null)
                    throw new NotImplementedException("Location is not defined");

                var cell = sender as GeoTagCell;
                if (cell == null)
                    return;

                TemporaryObject clickedTag = cell.BindingContext as TemporaryObject;
                if (clickedTag == null)
                    return;

                string result = await Messager.ActionSheet(AppResources.TitleChooseAction, null, null,
                    AppResources.LabelDetachLocationTag, AppResources.LabelReplaceLocationTag);
                if (result == AppResources.LabelDetachLocationTag)
                {
                    // The commands wrap async void handlers that catch their own errors, so
                    // failures inside them do not reach this catch.
                    DeleteGeotagCommand.Execute(clickedTag);
                }
                else if (result == AppResources.LabelReplaceLocationTag)
                {
                    ReplaceGeotagCommand.Execute(clickedTag);
                }
            }
            catch (Exception exception)
            {
                Messager.Error(AppResources.ExceptionCannotReplaceLocationTag, exception.Message);
            }
        }

    }
}
