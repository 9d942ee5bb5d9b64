/*
 * Holds the action tiles for one geolocation and keeps their live variable values updated.
 * RefreshAsync swaps in a new location model on a background task: it drops the variable
 * subscription, disposes the old tiles, builds one tile per defined action through the factory,
 * and subscribes to the variables those tiles need. Values from the polling watch-list provider
 * started in the constructor are routed to each tile whose variable names match. TilesUpdated
 * fires after the old tiles are cleared and again when the refresh ends, and the busy flag and
 * busy text report progress or the error message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaTo.Authentication;
using ElvaTo.WatchList;
using ElvaTo.WatchList.Dependencies;
using ElvaTo.Services;
using ElvaTo.Models;
using ElvaTo.WebServices.RealTimeData.Models;
using ElvaTo;
using System.Xml.Serialization;
using ElvaTo.WatchList.Interfaces;
using Net.Shared.Property;
using Net.Shared.Helpers;
using ElvaTo.WebServices.GeoServices.Models;
using ElvaTo.Garlatia.ActionViews;
using ElvaTo.Garlatia.ActionTiles;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Messaging.Helpers;
using ElvaTo.Resources;

namespace ElvaTo.Garlatia
{		
    public class LocationViewModel : NotifyProperty, ILocationViewModel, IDisposable
    {
        private IWatchListProvider variablesProvider;
        public GeoLocationModel Model { get; private set; }
        public IActionTilesFactory ActionTilesFactory { get; }

        public event EventHandler TilesUpdated;

        /// <summary>
        /// Keyed by the action model itself, so lookups and the Except step in RefreshAsync rely on
        /// how GeoActionModel implements equality.
        /// </summary>
        public ConcurrentDictionary<GeoActionModel, IActionTileViewModel> Tiles { get; private set; }
        public IEnumerable<IActionTileViewModel> OrderedTiles
        {
            get
            {
                // Highest Order comes first, the same order applied to DefinedActions during a
                // refresh.
                return Tiles.Values.OrderByDescending(x => x.Order);
            }
        }

        public Cached<bool> IsSingleAction { get; private set; }

        public ValueProperty<bool> IsBusy { get; private set; }
        public ValueProperty<string> BusyContent { get; private set; }

        public Cached<bool> IsComissioningAllowed { get; private set; }
        public LocationViewModel(IActionTilesFactory actionTilesFactory)
        {
            variablesProvider = new WatchListProvider();
            variablesProvider.ValueReceived += VariablesProvider_ValueReceived;
            variablesProvider.StartPolling(OnVariablesRefreshError);
            ActionTilesFactory = actionTilesFactory;

            Tiles = new ConcurrentDictionary<GeoActionModel, IActionTileViewModel>();

            // True when there is no model or exactly one defined action. A model with a null
            // action list gives false, because a null count never equals 1.
            IsSingleAction = new Cached<bool>(() => this.Model == null || this.Model.DefinedActions?.Count == 1);
            IsBusy = new ValueProperty<bool>(false);
            BusyContent = new ValueProperty<string>(string.Empty);

            // Depends on the host of the model's source and is recomputed at the start and end of
            // every refresh.
            IsComissioningAllowed = new Cached<bool>(() => this.Model?.Source != null && Models.GeoLocationsConfigurationModel.GeoTagsComissioning(this.Model.Source.Hostname));
        }
        private void OnVariablesRefreshError(Exception exc)
        {
            Messager.LogError("[GARLATIA]", "Variables update error " + exc.Message);
        }

        public Task RefreshAsync(GeoLocationModel model, CancellationToken token = default(CancellationToken))
        {
            IsComissioningAllowed.UpdateCache();

            // Fast path: there is nothing to do when both models are null or the new one
            // deep-equals the current one.
            if((this.Model == null && model == null) || (this.Model != null && this.Model.DeepEquals(model)))
            {
                return Task.FromResult<bool>(true);
            }
            else
            {
                return Task.Factory.StartNew(() =>
                {
                    token.ThrowIfCancellationRequested();

                    // Checked again inside the task because Model may have changed between
                    // scheduling and running.
                    if ((this.Model == null && model == null) || (this.Model != null && this.Model.DeepEquals(model)))
                    {
                        return;
                    }

                    try
                    {
                        IsBusy.Value = true;
                        BusyContent.Value = this.Model == null ? AppResources.LabelScanning : AppResources.LabelChangingLocation;

                        // Removal of the old subscriptions is started here, before the tiles are
                        // disposed, and is not awaited.
                        UnsubscribeFromVariables();

                        Cleanup();

                        // Raised while Tiles is empty, so views can drop the old tiles before the
                        // new ones exist.
                        this.TilesUpdated?.Invoke(this, EventArgs.Empty);

                        this.Model = model;
                        
                        if (this.Model == null)
                        {
                            BusyContent.Value = AppResources.LabelNoLocations;
                            // Returning inside the try still runs the finally block, which raises
                            // TilesUpdated and clears IsBusy while the no-locations text stays
                            // shown.
                            return;
                        }
						
                        if (this.Model.DefinedActions != null && this.Model.DefinedActions.Any())
                        {
                            this.Model.DefinedActions = this.Model.DefinedActions.OrderByDescending(x => x.Order).ToList();
                        }
                        else
                        {
                            // A model with no actions goes to the general catch below, which shows
                            // this message as the busy text; Model stays set to that model.
                            throw new Exception(AppResources.LabelNoActions);
                        }

                        foreach (var action in this.Model.DefinedActions)
                        {
                            if (!this.Tiles.ContainsKey(action))
                            {
                                var tile = this.ActionTilesFactory.GenerateViewModel(action);
                                // An action for which the factory returns null gets no tile.
                                if (tile != null)
                                {
                                    this.Tiles[action] = tile;
                                }
                            }
                        }

                        // Tiles whose action is no longer defined are removed and disposed.
                        foreach (var action in this.Tiles.Keys.Except(this.Model.DefinedActions))
                        {
                            if (this.Tiles.TryRemove(action, out var tile))
                            {
                                (tile as IDisposable)?.Dispose();
                            }
                        }
                        token.ThrowIfCancellationRequested();

                        // Started without awaiting; only tiles with no TileError contribute
                        // variables.
                        SubscribeToVariables(this.Model.Source).SilentRun();

                        // Empty busy text marks a successful load.
                        BusyContent.Value = string.Empty;
                    }
                    catch (TaskCanceledException)
                    {
                        throw;
                    }
                    catch (Exception exc)
                    {
                        BusyContent.Value = exc.Message;
                    }
                    finally
                    {
                        token.ThrowIfCancellationRequested();
                        this.TilesUpdated?.Invoke(this, EventArgs.Empty);
                        // Recomputed once Model is final, so the single-action state matches the
                        // new action count.
                        IsSingleAction.UpdateCache();
                        // Evaluated again for the new model; the check at the start saw the old one.
                        IsComissioningAllowed.PostUpdateCache();
                        IsBusy.Value = false;
                    }
                }, token);
            }
        }
        
        private void VariablesProvider_ValueReceived(object sender, WatchList.EventArgs.RealTimeValuesUpdatedArgs e)
        {
            // For each change, the first property of its first value is taken as the variable name
            // and matched case-insensitively against the tile's variables. For example, a change
            // named "temp" reaches a tile that lists "Temp".
            foreach (var tile in Tiles.Values.OfType<IActionTileVariableViewModel>())
            {
                tile.UpdateVariables(e.Change
                                        .Select(val => new { val = val, variable = val.Values.First() })
                                        .Select(a => new { item = a, name = a.variable.Properties[0] })
                                        .Where(a => tile.Variables.Contains(a.name, StringComparer.CurrentCultureIgnoreCase))
                                        .Select(a => a.item.variable));
            }
        }

        private async Task SubscribeToVariables(TaldaTec server)
        {
            // Collects the distinct names across all tiles without an error, compared
            // case-insensitively so "Temp" and "temp" are requested once; empty names are skipped.
            var variables = Tiles.Values.OfType<IActionTileVariableViewModel>()
                .Where(t => string.IsNullOrEmpty(t.TileError))
                .SelectMany(t => t.Variables)
                .Where(v => !string.IsNullOrEmpty(v))
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            // With no variables, no subscription request is sent at all.
            if (variables.Count == 0)
            {
                return;
            }

            var subscribe = await variablesProvider.AddSubscription(new VariableSubscription(server) { VariableRequestParameters = new VariableRequestParameters(variables) });

            // A refused subscription is raised as an exception carrying a localized message.
            if (!subscribe)
            {
                throw new Exception(AppResources.ExceptionSubscriptionFailed);
            }
        }

        private void UnsubscribeFromVariables()
        {
            this.variablesProvider?.RemoveSubscriptions().SilentRun();
        }

        private void Cleanup()
        {
            this.Model = null;

            // The disposables are copied before Clear, so each tile is disposed once and only
            // after the dictionary no longer exposes it.
            var disposables = this.Tiles.Values.OfType<IDisposable>().ToList();
            this.Tiles.Clear();

            foreach (var disposable in disposables)
            {
                disposable.Dispose();
            }
        }

        public void Dispose()
        {
            // After Cleanup, Tiles is empty, so a value arriving before the handler is detached
            // reaches no tile.
            this.Cleanup();
            if (this.variablesProvider != null)
            {
                this.variablesProvider.ValueReceived -= VariablesProvider_ValueReceived;   
                this.variablesProvider?.Dispose();   
            }
        }
    }
}
