/*
 * Turns a list of messages into a set of live action tiles and keeps the tiles' watched variables
 * updated. Refresh replays the messages through GetTiles, compares the resulting message and tile
 * signatures with the last ones shown, and either just refreshes the answer permission or rebuilds
 * every tile through the factory. After a rebuild it subscribes the watch-list provider to the
 * variables the tiles need. Provider updates arrive through VariablesProvider_ValueReceived and
 * are fanned out to the tiles that watch those names. Dispose releases the tiles and detaches from
 * the provider.
 */
using Messaging.Shared.ViewModels;
using ElvaTo.Garlatia;
using ElvaTo.Garlatia.ActionViews;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WatchList;
using ElvaTo.WatchList.Dependencies;
using ElvaTo.WatchList.EventArgs;
using ElvaTo.WatchList.Interfaces;
using ElvaTo.WebServices.RealTimeData.Models;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Net.Shared.Helpers;
using Net.Shared.Property;
using Messaging.Shared.Models;

namespace ElvaTo.Messaging.Views.UI
{
    public class TilesMessageViewModel : NotifyProperty, ILocationViewModel, IDisposable
    {
        /// <summary>
        /// Created and polling from the constructor onward, so values can arrive before any Refresh
        /// has built tiles; those updates find no tiles and are dropped.
        /// </summary>
        private IWatchListProvider _variablesProvider;

        #region Data Containers

        /// <summary>
        /// Distinct message IDs behind the tiles now shown; with _displayedTiles this is the
        /// signature Refresh compares to decide whether a rebuild is needed.
        /// </summary>
        private IList<Guid> _displayedMessages = new List<Guid>();
        /// <summary>
        /// One "tileId|messageId" entry per shown tile, so the same tile id coming from a different
        /// message counts as a change.
        /// </summary>
        private IList<string> _displayedTiles = new List<string>();
        /// <summary>
        /// The last list passed to Refresh, kept so an element-wise equal list can return at once.
        /// </summary>
        private IList<Message> _messages;
        /// <summary>
        /// Live tiles keyed by tile id, compared case-insensitively to match the keys GetTiles
        /// produces.
        /// </summary>
        private ConcurrentDictionary<string, IActionTileViewModel> _tiles;

        #endregion Data Containers

        #region Properties

        /// <summary>
        /// Highest Order first; the sort is redone on each enumeration, so it reflects the
        /// dictionary at that moment.
        /// </summary>
        public IEnumerable<IActionTileViewModel> OrderedTiles => _tiles.Values.OrderByDescending(x => x.Order);

        public IActionTilesFactory ActionTilesFactory { get; }

        public Cached<bool> IsSingleAction { get; private set; }

        public ValueProperty<bool> IsEnabled { get; private set; }

        public ValueProperty<bool> IsBusy { get; private set; }

        public ValueProperty<string> BusyContent { get; private set; }

        #endregion Properties

        public event EventHandler TilesUpdated;

        public TilesMessageViewModel(IActionTilesFactory actionTilesFactory)
        {
            _variablesProvider = new WatchListProvider();
            _variablesProvider.ValueReceived += VariablesProvider_ValueReceived;
            // The error callback only logs, so a failed poll leaves the current tiles and values
            // as they are.
            _variablesProvider.StartPolling(OnVariablesRefreshError);

            ActionTilesFactory = actionTilesFactory;
            _tiles = new ConcurrentDictionary<string, IActionTileViewModel>(StringComparer.CurrentCultureIgnoreCase);

            // The delegate always yields false; the cache is only asked to update again at the end
            // of a Refresh rebuild.
            IsSingleAction = new Cached<bool>(() => false);
            IsBusy = new ValueProperty<bool>(false);
            BusyContent = new ValueProperty<string>(string.Empty);
            IsEnabled = new ValueProperty<bool>(true);
        }

        private void OnVariablesRefreshError(Exception exc)
        {
            Messager.LogError("[GARLATIA]", $"Variables update error {exc.Message}");
        }

        #region UI Initialization

        /// <summary>
        /// Builds the tile set by replaying the messages in list order, so a later message wins. An
        /// "addtiles" message adds or replaces tiles by their trimmed "id" attribute, and elements with
        /// no id are skipped. A "removetiles" message removes only tiles gathered so far, and a
        /// blank value clears them all. Keys compare case-insensitively, so "A1" and "a1" are the
        /// same tile.
        /// </summary>
        public static Dictionary<string, (TaldaTec server, Message message, XElement tile)> GetTiles(TaldaTec server, IList<Message> messages)
		{
            var tiles = new Dictionary<string, (TaldaTec server, Message message, XElement tile)>(StringComparer.CurrentCultureIgnoreCase);
			
            foreach (var message in messages ?? Enumerable.Empty<Message>())
            {
                var type = Extras.GetType(message.CompiledExtra);
                if (type == "addtiles")
                {
                    foreach (XElement t in message.CompiledExtra.Elements())
                    {
                        var id = t.Attribute("id")?.Value?.Trim();
                        if (!string.IsNullOrWhiteSpace(id))
                        {
                            tiles[id] = (server, message, t);
                        }
                    }
                }
                else if (type == "removetiles")
                {
                    if (string.IsNullOrWhiteSpace(message.CompiledExtra.Value))
                    {
                        tiles.Clear();
                    }
                    else
                    {
                        // A value such as "A1, b2;c3" yields A1, b2 and c3, because the separators
                        // are spaces, tabs, commas and semicolons and empty pieces are dropped.
                        foreach (var id in message.CompiledExtra.Value
                                                  .Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                                                  .Select(x => x.Trim()))
                        {
                            tiles.Remove(id);
                        }
                    }
                }
            }
            return tiles;
		}

        public void Refresh(MessagesPageContext manager, TaldaTec server, IList<Message> messages)
        {
            // The manager is handed to the factory before any early return, so later tile actions
            // use the newest page context even when the tiles stay the same.
            if (ActionTilesFactory is MessagingTilesFactory factory)
            {
                factory.Manager = manager;
            }
            if ((_messages == null) && (messages == null))
            {
                return;
            }
            // SequenceEqual compares the messages element by element in order, so a reordered list
            // still goes on to the signature check below.
            if ((_messages != null) && (messages != null) && _messages.SequenceEqual(messages))
            {
                return;
            }
            try
            {
                var tiles = GetTiles(server, messages);
                // Example: tiles a and b from message M1 and tile c from M2 give displayed [M1,
                // M2] and displayedTiles ["a|M1", "b|M1", "c|M2"].
                var displayed = tiles.Select(x => x.Value.message.MessageID).Distinct().ToList();
                var displayedTiles = tiles.Select(x => x.Key + "|" + x.Value.message.MessageID).ToList();

                // The lists hold distinct items, so equal counts plus a full intersection means the
                // same set of messages, and the same tiles from each, is shown. In that case the
                // tiles are kept and only the answer permission is refreshed.
                if ((_displayedMessages.Count == displayed.Count) && (_displayedMessages.Count == _displayedMessages.Intersect(displayed).Count())
                    && (_displayedTiles.Count == displayedTiles.Count) && (_displayedTiles.Count == _displayedTiles.Intersect(displayedTiles).Count()))
                {
                    _messages = messages;
                    IsEnabled.Value = manager.IsAnswerAllowed(_displayedMessages.ToArray());
                    BusyContent.Value = string.Empty;
                    return;
                }
                try
                {
                    IsBusy.Value = true;
                    BusyContent.Value = AppResources.LabelLoading;
                    // The old subscriptions are dropped before the tiles are disposed, so provider
                    // updates stop targeting tiles that are about to be released.
                    UnsubscribeFromVariables();
                    Cleanup();
                    _displayedMessages = displayed;
                    _displayedTiles = displayedTiles;
                    _messages = messages;
                    // Reached when messages is null but the old list was not: the old tiles are
                    // already gone, the finally block still raises TilesUpdated, and the outer
                    // catch shows this label in BusyContent.
                    if (_messages == null)
                    {
                        throw new Exception(AppResources.LabelNoActions);
                    }
                    foreach (var tileInfo in tiles)
                    {
                        // A tile the factory returns as null is left out, so the dictionary can
                        // hold fewer tiles than GetTiles found.
                        var tile = ActionTilesFactory.GenerateViewModel(tileInfo.Value);
                        if (tile != null)
                        {
                            if (_tiles.TryRemove(tileInfo.Key, out var existingTile))
                            {
                                (existingTile as IDisposable)?.Dispose();
                            }
                            _tiles[tileInfo.Key] = tile;
                        }
                    }
                    // Keys are copied to an array, because a lazy Except over the dictionary's
                    // keys would read them while TryRemove changes the dictionary.
                    foreach (var oldTile in _tiles.Keys.Except(tiles.Keys))
                    {
                        if (_tiles.TryRemove(oldTile, out var existing))
                        {
                            (existing as IDisposable)?.Dispose();
                        }
                    }
                    IsEnabled.Value = manager.IsAnswerAllowed(_displayedMessages.ToArray());
                    // This is an async call, so a failed subscription faults the returned task and
                    // never reaches this method's catch.
                    SubscribeToVariables(server).SilentRun();
                    BusyContent.Value = string.Empty;
                }
                finally
                {
                    // Runs on success and on failure, so listeners always re-read OrderedTiles and
                    // the busy flag is always cleared.
                    TilesUpdated?.Invoke(this, EventArgs.Empty);
                    IsBusy.Value = false;
                    IsSingleAction.PostUpdateCache();
                }
            }
            catch (Exception ex)
            {
                // On failure the error text replaces the busy label and the view is enabled again,
                // so the user is not left blocked.
                BusyContent.Value = ex.Message;
                IsEnabled.Value = true;
                IsBusy.Value = false;
            }
        }

        private void VariablesProvider_ValueReceived(object sender, RealTimeValuesUpdatedArgs e)
        {
            // Each change is reduced to its first value, and that value's first property is taken
            // as the variable name; a change with no values makes First throw.
            foreach (IActionTileVariableViewModel tile in _tiles.Values.OfType<IActionTileVariableViewModel>())
            {
                tile.UpdateVariables(e.Change
                                                .Select(val => (val: val, variable: val.Values.First()))
                                                .Select(val => (val: val, name: val.variable.Properties[0]))
                                                .Where(val => tile.Variables.Contains(val.name, StringComparer.CurrentCultureIgnoreCase))
                                                .Select(val => val.val.variable));
            }
        }

        private async Task SubscribeToVariables(TaldaTec server)
        {
            // Only tiles without a TileError take part, and blank names and case-only duplicates
            // are removed, so each variable is requested once.
            var variables = _tiles.Values.OfType<IActionTileVariableViewModel>()
                                             .Where(t => string.IsNullOrEmpty(t.TileError))
                                             .SelectMany(t => t.Variables)
                                             .Where(v => !string.IsNullOrEmpty(v))
                                             .Distinct(StringComparer.CurrentCultureIgnoreCase)
                                             .ToList();
            // With no variables to watch, the provider is left with no subscription, since
            // UnsubscribeFromVariables ran just before.
            if (!variables.Any())
            {
                return;
            }
            if (!await _variablesProvider.AddSubscription(new VariableSubscription(server)
            {
                VariableRequestParameters = new VariableRequestParameters(variables)
            }))
            {
                throw new Exception(AppResources.ExceptionSubscriptionFailed);
            }
        }

        private void UnsubscribeFromVariables()
        {
            _variablesProvider?.RemoveSubscriptions().SilentRun();
        }

        private void Cleanup()
        {
            // The tiles are copied out and the dictionary is cleared before any Dispose runs, so a
            // tile that throws while disposing is already out of the dictionary.
            var tiles = _tiles.Values.OfType<IDisposable>().ToList();
            _tiles.Clear();
            foreach (var disposable in tiles)
            {
                disposable.Dispose();
            }
        }

        public void Dispose()
        {
            Cleanup();
            if (_variablesProvider != null)
            {
                // The handler is removed before the provider is disposed, so no late update
                // reaches tiles that Cleanup has already released.
                _variablesProvider.ValueReceived -= VariablesProvider_ValueReceived;
                _variablesProvider?.Dispose();
            }
        }

        #endregion UI Initialization
    }
}
