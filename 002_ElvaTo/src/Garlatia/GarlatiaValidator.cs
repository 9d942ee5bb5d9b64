/*
 * Produces the warning text for the Garlatia screen. GetStatus checks conditions in a fixed order
 * and returns the first message that applies, or an empty string when nothing is wrong. The order
 * is: tracking service, network, active accounts and their recorded server statuses, whether
 * location storage has received a response, and which adapters are disabled. The result is held in
 * the Status cache. That cache is recomputed on Subscribe and whenever the server health manager
 * reports a geolocation status change that actually alters the per-server table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Shared;
using Net.Shared.Property;
using Net.Shared.Helpers;
using ElvaTo.Authentication;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Interfaces;
using ElvaTo.Garlatia;
using ElvaTo.Helpers;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Models;
using ElvaTo.Services;
using Xamarin.Forms;
using ElvaTo.Core.EventArg;
using ElvaTo.Core;
using Newtonsoft.Json;
using ElvaTo.Resources;

namespace ElvaTo.Garlatia
{   
    public class GarlatiaValidator : IDisposable
    {   
        /// <summary>
        /// Maps a server Id to its last reported status text. A null status removes the entry, so
        /// only servers with a current status are kept.
        /// </summary>
        private readonly Dictionary<string, string> ServerErrors = new Dictionary<string, string>();
        /// <summary>
        /// Resolved on the first Subscribe and released by Unsubscribe, so the handler is attached
        /// at most once at a time.
        /// </summary>
        private IServerHealthManager _healthManager;
                
        public Cached<string> Status { get; private set; }        

        public GarlatiaValidator()
        {
            this.Status = new Cached<string>(GetStatus);
        }

        public void Subscribe()
        {
            if(_healthManager == null)
            {
                _healthManager = Kernel.Get<IServerHealthManager>(required: true);
                _healthManager.StatusChanged += _healthManager_StatusChanged;
            }

            // Refreshed on every Subscribe, so the text is current when the page reappears even if
            // no event arrived in the meantime.
            this.Status.UpdateCache();
        }

        public void Unsubscribe()
        {
            if(_healthManager != null)
            {
                _healthManager.StatusChanged -= _healthManager_StatusChanged;
                _healthManager = null;
            }
        }

        private void _healthManager_StatusChanged(object sender, ServerHealthEventArgs e)
        {
            // Only geolocation updates count, and the cache is recomputed only when the stored
            // status for that server changed.
            if ((e.IsGeolocationUpdate) && SaveServerStatus(e.Server.Id, e.Status))
            {
                this.Status.UpdateCache();
            }
        }

        /// <summary>
        /// Returns whether the table changed. For example, reporting "timeout" for server A twice
        /// stores it the first time (true) and returns false the second time, so no recompute
        /// happens. A later null removes A and returns true even if A had no entry.
        /// </summary>
        private bool SaveServerStatus(string serverId, string status)
        {
            if(status == null)
            {
                ServerErrors.Remove(serverId);
                return true;
            }

            if(ServerErrors.TryGetValue(serverId, out var oldStatus) && string.Equals(oldStatus, status))
            {
                return false;
            }

            ServerErrors[serverId] = status;
            return true;
        }

        public string GetStatus()
        {
            if (!TrackingService.IsWorking)
            {
                return AppResources.ExceptionTrackingServiceStopped;
            }

            if (!ConnectivityHelper.IsConnected)
            {
                // With no connection, an enabled WiFi adapter is reported as connecting;
                // otherwise, including when no network helper is registered, the network is shown
                // as unavailable.
                var networkHelper = DependencyService.Get<INetworkHelper>();
                if (networkHelper != null && networkHelper.IsWiFiEnabled)
                {
                    return AppResources.LabelNetworkConnecting;
                }
                else
                {
                    return AppResources.LabelNetworkUnavailable;
                }
            }
            
            var serverConnected = false;
            var geoServicesAvailable = false;
            var geoServicesWorking = false;
            var geoTagsDownloaded = false;
            var hasServerError = false;

            var accounts = Kernel.Get<IAccountManagement>(required: true).Accounts.ToList();
            var adapterManager = DependencyService.Get<IAdapterManager>();
            // Any active account sets the four flags together. The loop stops at the first active
            // account that has no entry in ServerErrors, setting hasServerError.
            foreach (var server in accounts)
            {
                if (server.IsActive)
                {
                    serverConnected = true;
                    geoServicesWorking = true;
                    geoServicesAvailable = true;
                    geoTagsDownloaded = true;

                    if (!ServerErrors.ContainsKey(server.Id))
                    {
                        hasServerError = true;
                        break;
                    }
                }
            }

            if (!serverConnected)
            {
                return AppResources.LabelNoServersConnected;
            }

            if (!geoServicesWorking)
            {
                return AppResources.LabelLocatingServiceLoading;
            }
            
            if (!geoServicesAvailable)
            {
                return AppResources.LabelLocatingServiceDisabled;
            }

            if (!geoTagsDownloaded)
            {
                return AppResources.LabelUnableDownloadGeotags;
            }

            // Reached when no active account lacks a ServerErrors entry. Outside maintenance mode
            // a generic message is shown. In maintenance mode each account with an entry becomes a
            // line "Alias: status"; for example, A with "timeout" and B with "refused" give the
            // lines "A: timeout" and "B: refused".
            if (!hasServerError)
            {
                if (!AppConfiguration.Config.MaintenanceMode)
                {
                    return AppResources.LabelNoServersAvailable;
                }
                else
                {
                    return string.Join(System.Environment.NewLine, accounts.Where(q => ServerErrors.ContainsKey(q.Id)).Select(q => q.Alias + ": " + ServerErrors[q.Id]));
                }
            }

            var manager = Kernel.Get<IGarlatiaStorage>(required: true);
            // Until the storage has received a response, the message names the disabled adapters
            // if there are any, and otherwise reports no locations.
            if (!manager.ResponseReceived)
            {
                var toEnableAdapters = new List<string>();
                // Adapter state is refreshed first, so Enabled is read after the manager has
                // updated it.
                adapterManager?.RefreshAdapterState();
                if (adapterManager != null)
                {
                    var failing = new List<string>();

                    foreach (var adapter in adapterManager.GetAvailableAdapters())
                    {
                        bool enabled = adapter.Enabled.Value;

                        if (!enabled)
                        {
                            failing.Add(string.Format("{0}={1}", adapter.Name, adapter.Enabled.Value));
                            toEnableAdapters.Add(adapter.Image);
                        }
                    }

                    if (failing.Count > 0)
                    {
                        Messager.LogTrace("[ADAPTERS]", "No adapters:" + string.Join(" ", failing));
                    }

                    // Disabled adapters are recognised by their image name. Both present gives the
                    // combined message, either one alone gives its own message, and neither falls
                    // through to the no-locations text.
                    if (toEnableAdapters.Contains("bletag.png"))
                    {
                        if (toEnableAdapters.Contains("nfctag.png"))
                        {
                            return AppResources.LabelNoNfcAndBT;
                        }
                        else
                        {
                            return AppResources.LabelNoBT;
                        }
                    }
                    else if (toEnableAdapters.Contains("nfctag.png"))
                    {
                        return AppResources.LabelNoNfc;
                    }
                }

                return AppResources.LabelNoLocations;
            }
            else
            {
                // Empty text means there is no warning to show.
                return "";   
            }
        }

        public void Dispose()
        {
            // Disposal only detaches the health manager handler.
            Unsubscribe();        
        }
    }
}
