/*
 * Keeps a case-insensitive map of tile view models fed by two sources: the actions defined on a
 * GeoLocationModel, and tile XML carried by "addtiles" and "removetiles" messages. Refresh
 * compares its inputs with the last ones and, when they differ, either keeps the tiles and updates
 * state or rebuilds them through ActionTilesFactory, resubscribes to variables and raises
 * TilesUpdated. A WatchListProvider starts polling in the constructor, and the values it receives
 * are passed to each tile that declares matching variable names. Dispose releases the tiles and
 * the provider.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;
using Net.Shared.Helpers;
using Net.Shared.Property;
using Newtonsoft.Json;
using ElvaTo.Garlatia;
using ElvaTo.Garlatia.ActionViews;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WatchList.Dependencies;
using ElvaTo.WatchList.Interfaces;
using ElvaTo.WatchList.EventArgs;
using ElvaTo.WebServices.GeoServices.Models;
using ElvaTo.WebServices.RealTimeData.Models;

namespace ElvaTo.Messaging.Views.UI
{
    public class TilesMixedViewModel : NotifyProperty, ILocationViewModel, IDisposable
    {
        /// <summary>
        /// These three lists record what the last full rebuild displayed, and the fast path in
        /// Refresh compares new input against them.
        /// </summary>
        private IList<Guid> _displayedMessages   = new List<Guid>();
        private IList<string> _displayedActions = new List<string>();
        private IList<string> _displayedTiles = new List<string>();
        private IList<Message> _messages;
        private GeoLocationModel _model;
        private IWatchListProvider _variablesProvider;
        /// <summary>
        /// Keys are either "m:" plus an action name or a message tile id, and lookups ignore case.
        /// </summary>
        private ConcurrentDictionary<string, IActionTileViewModel> _tiles;
        /// <summary>
        /// This is recomputed on each read, with the highest Order first.
        /// </summary>
        public IEnumerable<IActionTileViewModel> OrderedTiles => _tiles.Values.OrderByDescending(x => x.Order);
        public IActionTilesFactory ActionTilesFactory { get; }
        public Cached<bool> IsSingleAction { get; private set; }
        public ValueProperty<bool> IsBusy { get; private set; }
        public ValueProperty<string> BusyContent { get; private set; }
        public ValueProperty<bool> IsEnabled { get; private set; }
        public event EventHandler TilesUpdated;

        public TilesMixedViewModel(IActionTilesFactory actionTilesFactory)
        {
            // Polling starts at construction, and refresh errors are only logged by
            // OnVariablesRefreshError.
            _variablesProvider = new WatchListProvider();
            _variablesProvider.ValueReceived += VariablesProvider_ValueReceived;
            _variablesProvider.StartPolling(OnVariablesRefreshError);

            ActionTilesFactory = actionTilesFactory;
            _tiles = new ConcurrentDictionary<string, IActionTileViewModel>(StringComparer.CurrentCultureIgnoreCase);
            // The cached value comes from a function that returns false, and Refresh asks for a
            // cache update after each rebuild.
            IsSingleAction = new Cached<bool>(() => false);
            IsBusy = new ValueProperty<bool>(false);
            BusyContent = new ValueProperty<string>(string.Empty);
            IsEnabled = new ValueProperty<bool>(true);
        }

        private void OnVariablesRefreshError(Exception exc)
        {
            Messager.LogError("[GARLATIA]", $"Variables update error {exc.Message}");
        }

        private static string GetActionTileName(GeoActionModel action)
        {
            // The "m:" prefix keeps action keys apart from message tile ids. For example,
            // ActionFullName "Pump.Start" becomes "m:Pump.Start".
            return $"m:{action.ActionFullName}";
        }

        private static Dictionary<string, GeoActionModel> GetGarlatiaTiles(GeoLocationModel model)
        {
            var result = new Dictionary<string, GeoActionModel>(StringComparer.CurrentCultureIgnoreCase);
            if (model == null)
                return result;
            // If two actions share a full name, the later one replaces the earlier.
            foreach (var action in model.DefinedActions ?? Enumerable.Empty<GeoActionModel>())
                result[GetActionTileName(action)] = action;

            var validActionNames = (model.DefinedActions ?? Enumerable.Empty<GeoActionModel>()).Select(GetActionTileName);
            foreach (var actionName in result.Keys.Except(validActionNames).ToList())
                result.Remove(actionName);

            return result;
        }

        private static Dictionary<string, (TaldaTec server, Message message, XElement tile)> GetMessagingTiles(
            TaldaTec server,
            IList<Message> messages)
        {
            var result = new Dictionary<string, (TaldaTec server, Message message, XElement tile)>(StringComparer
                .CurrentCultureIgnoreCase);
            // Without a server, no message tiles are produced even when messages are present.
            if (server == null)
                return result;

            // Messages are applied in list order, so later ones override earlier ones. For
            // example, an addtiles with ids a and b followed by a removetiles of "a" leaves only
            // b.
            foreach (var message in messages ?? Enumerable.Empty<Message>())
            {
                var messageType = Extras.GetType(message.CompiledExtra);
                switch (messageType)
                {
                    //Parse Action Tiles
                    case "addtiles":
                        {
                            foreach (var tileXml in message.CompiledExtra.Elements())
                            {
                                // The id is trimmed, elements without an id are ignored, and a
                                // repeated id keeps the latest element and its message.
                                var tileId = tileXml.Attribute("id")?.Value?.Trim();
                                if (!string.IsNullOrWhiteSpace(tileId))
                                {
                                    result[tileId] = (server, message, tileXml);
                                }
                            }
                        }

                        break;

                    case "removetiles":
                        {
                            // An empty removetiles clears every tile collected so far from earlier
                            // messages.
                            if (string.IsNullOrWhiteSpace(message.CompiledExtra.Value))
                                result.Clear();
                            else
                            {
                                // Ids are split on space, tab, comma and semicolon. For example,
                                // "a, b;c" yields a, b and c.
                                var removeIds = message.CompiledExtra.Value
                                    .Split(new[] {' ', '\t', ',', ';'}, StringSplitOptions.RemoveEmptyEntries)
                                    .Select(x => x.Trim());
                                foreach (var removeId in removeIds)
                                    result.Remove(removeId);
                            }
                        }
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs synchronously and only starts the variable subscription without awaiting it. The
        /// manager is pushed into a MixedTilesFactory before anything else, because
        /// GenerateViewModel may use it.
        /// </summary>
        public void Refresh(MessagesPageContext manager, GeoLocationModel model, IList<Message> messages)
        {
            if (ActionTilesFactory is MixedTilesFactory mixedFactory)
                mixedFactory.Manager = manager;

            // This is true when the previous and new models are both null or deep-equal. Together
            // with the next flag being true, it means nothing changed, and Refresh returns early.
            var modelChanged = _model == null && model == null ||
                                _model != null && model != null && _model.DeepEquals(model);

            // The lists are compared element by element, in order, using the default equality for
            // Message.
            var messagesChanged = _messages == null && messages == null ||
                                _messages != null && messages != null && _messages.SequenceEqual(messages);

            if (modelChanged && messagesChanged)
                return;

            try
            {
                var server = model?.Source;
                var tilesMessages = GetMessagingTiles(server, messages);
                var tilesAction = GetGarlatiaTiles(model);

                // These are the distinct ids of messages that supplied at least one surviving
                // tile.
                var displayedMessages = tilesMessages.Select(x => x.Value.message.MessageID).Distinct().ToList();
                var displayedActions = tilesAction.Keys.ToList();
                // Pairing the tile id with its message id means that a tile moving to another
                // message forces a rebuild. For example, "t1|" followed by the message id.
                var displayedTiles = tilesMessages.Select(x => x.Key + "|" + x.Value.message.MessageID).ToList();

                // Fast path: the same set of message ids, the same tiles from each and the same set
                // of action keys means the existing tiles are kept. Only the stored inputs, the
                // enabled state and the busy text are refreshed. A null model never takes this path.
                if (model != null &&
                    _displayedMessages.Count == displayedMessages.Count &&
                    _displayedActions.Count == displayedActions.Count &&
                    _displayedMessages.Count == _displayedMessages.Intersect(displayedMessages).Count() &&
                    _displayedActions.Count == _displayedActions.Intersect(displayedActions,
                        StringComparer.CurrentCultureIgnoreCase).Count() &&
                    _displayedTiles.Count == displayedTiles.Count &&
                    _displayedTiles.Count == _displayedTiles.Intersect(displayedTiles).Count())
                {
                    _model = model;
                    _messages = messages;
                    IsEnabled.Value = manager.IsAnswerAllowed(_displayedMessages.ToArray());
                    BusyContent.Value = string.Empty;
                    return;
                }

                try
                {
                    // Input is disabled and the busy state is shown before the old tiles are torn
                    // down.
                    IsEnabled.Value = false;
                    IsBusy.Value = true;
                    // LabelScanning appears when there was no previous model, and LabelLoading
                    // otherwise.
                    BusyContent.Value = _model == null ? AppResources.LabelScanning : AppResources.LabelLoading;
                    // Unsubscribing is started but not awaited.
                    UnsubscribeFromVariables();
                    Cleanup();

                    // The inputs are stored before the null check, so a repeated refresh with a
                    // null model and unchanged messages returns early at the top.
                    _model = model;
                    _messages = messages;
                    _displayedMessages = displayedMessages;
                    _displayedActions = displayedActions;
                    _displayedTiles = displayedTiles;

                    // This throw first passes through the finally block below, and the outer catch
                    // then shows the message and re-enables input.
                    if (_model == null)
                        throw new Exception(AppResources.LabelNoLocations);

                    foreach (var item in tilesAction)
                    {
                        // When the factory returns null for an entry, that entry gets no tile.
                        var tile = ActionTilesFactory.GenerateViewModel(item.Value);
                        if (tile != null)
                        {
                            if (_tiles.TryRemove(item.Key, out var previous))
                                (previous as IDisposable)?.Dispose();

                            _tiles[item.Key] = tile;
                        }
                    }

                    foreach (var item in tilesMessages)
                    {
                        // Casting to object boxes the tuple, so the factory's object-taking
                        // overload is called rather than the action overload.
                        var tile = ActionTilesFactory.GenerateViewModel((object)item.Value);
                        if (tile != null)
                        {
                            // Message tiles are added after action tiles, so a tile id equal to an
                            // action key replaces and disposes that action tile.
                            if (_tiles.TryRemove(item.Key, out var previous))
                                (previous as IDisposable)?.Dispose();

                            _tiles[item.Key] = tile;
                        }
                    }

                    // Keys found in neither source are removed and disposed.
                    var commonTiles = _tiles.Keys.Except(tilesAction.Keys).Except(tilesMessages.Keys).ToList();
                    foreach (var name in commonTiles)
                    {
                        if (_tiles.TryRemove(name, out var tile))
                            (tile as IDisposable)?.Dispose();
                    }

                    IsEnabled.Value = manager.IsAnswerAllowed(_displayedMessages.ToArray());
                    // The subscription task is not awaited, so a failed subscription does not
                    // reach the catch below.
                    SubscribeToVariables(server).SilentRun();
                    BusyContent.Value = string.Empty;
                }
                finally
                {
                    // This runs on success and on failure, before the outer catch sets its
                    // message.
                    TilesUpdated?.Invoke(this, EventArgs.Empty);
                    IsBusy.Value = false;
                    IsSingleAction.PostUpdateCache();
                }
            }
            catch (Exception exc)
            {
                // Any failure, including the missing-location case, is shown as the busy text and
                // leaves the view enabled.
                BusyContent.Value = exc.Message;
                IsEnabled.Value = true;
                IsBusy.Value = false;
            }
        }

        private void VariablesProvider_ValueReceived(object sender, RealTimeValuesUpdatedArgs e)
        {
            // For each variable tile, this keeps the changes whose first value's first property
            // name is in the tile's Variables, compared without case, and passes those first
            // values to the tile.
            foreach (var tile in _tiles.Values.OfType<IActionTileVariableViewModel>())
                tile.UpdateVariables(e.Change.Select(val => new { val, variable = val.Values.First() })
                    .Select(a => new { a, name = a.variable.Properties[0] }).Where(a => tile.Variables.Contains(a.name, StringComparer.CurrentCultureIgnoreCase))
                    .Select(a => a.a.variable));
        }

        private async Task SubscribeToVariables(TaldaTec server)
        {
            // This collects distinct, non-empty variable names from tiles that have no TileError.
            var variables = _tiles.Values.OfType<IActionTileVariableViewModel>()
                .Where(t => String.IsNullOrEmpty(t.TileError))
                .SelectMany(t => t.Variables)
                .Where(v => !String.IsNullOrEmpty(v))
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            // When no tile needs variables, no subscription is added.
            if (!variables.Any())
                return;

            var subscription = new VariableSubscription(server)
                {VariableRequestParameters = new VariableRequestParameters(variables)};

            var result = await _variablesProvider.AddSubscription(subscription);
            // A rejected subscription becomes an exception on the returned task.
            if (!result)
                throw new Exception(AppResources.ExceptionSubscriptionFailed);
        }

        private void UnsubscribeFromVariables()
        {
            _variablesProvider?.RemoveSubscriptions().SilentRun();
        }

        private void Cleanup()
        {
            // The disposable tiles are copied before the map is cleared, so each one is disposed
            // after it has left the map.
            var disposables = _tiles.Values.OfType<IDisposable>().ToList();
            _tiles.Clear();
            foreach (var item in disposables)
                item.Dispose();
        }

        public void Dispose()
        {
            Cleanup();
            if (_variablesProvider != null)
            {
                // The handler is detached before the provider is disposed.
                _variablesProvider.ValueReceived -= VariablesProvider_ValueReceived;
                _variablesProvider?.Dispose();
            }
        }
    }
}
