/*
 * Multi-server messaging provider that keeps one web client and one request scheduler per account
 * in a concurrent map and hands them to the base provider. The base looks up a server's client
 * through GetDataProvider. UpdateServersList keeps the map in line with active, supported
 * accounts, and SyncMessages queues downloads on each server's scheduler. Zone names are reloaded
 * from the location storage at construction and on every area change, and outgoing messages are
 * stamped with device, location and culture data.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Messaging.Shared.Helpers;

using Net.Shared;
using Net.Shared.Helpers;

using ElvaTo.Core;
using ElvaTo.Models;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.Messaging.WebClients;
using ElvaTo.WebServices.GeoServices.Models;

namespace ElvaTo.Messaging.Dependencies
{
    public class MessagingProvider : MessagingProviderBase, IMultiServerMessagingProvider
    {
        private readonly IGarlatiaStorage _garlatiaStorage;
        private readonly IAccountManagement _serverManagement;
        
        /// <summary>
        /// Maps each account to its client, scheduler and push flag; Contains and Except in
        /// UpdateServersList compare keys with the account type's own equality.
        /// </summary>
        private ConcurrentDictionary<TaldaTec, ServerInfo> _serverLoaders = new ConcurrentDictionary<TaldaTec, ServerInfo>();

        #region Constructor
        /// <summary>
        /// The parameterless constructor runs first, so dependencies are resolved and zones loaded
        /// before this one server is added, without the support check that UpdateServersList makes.
        /// </summary>
        public MessagingProvider(TaldaTec server):this()
        {
            _serverLoaders.TryAdd(server, new ServerInfo(new MessagingWebClient(server.Authenticator, server.RegistryService), new ElvaTo.Core.RequestScheduler()));
        }

        public MessagingProvider() :this(Kernel.Get<IMessagingStorage>(true), Kernel.Get<IGarlatiaStorage>(true), Kernel.Get<IAccountManagement>(true))
        { }

        public MessagingProvider(IMessagingStorage storage, IGarlatiaStorage garlatiaStorage, IAccountManagement serverManagement) : base(storage, null, false)
        {
            _serverManagement = serverManagement;
            _garlatiaStorage = garlatiaStorage;

            // Unsubscribed in Dispose; UpdateZones runs once here so Zones is filled before any
            // change event.
            _garlatiaStorage.AreasChanged += GarlatiaTrackerOnAreasChanged;
            UpdateZones();
        }
        #endregion
        #region Exposed Properties
        public IEnumerable<TaldaTec> Servers => _serverLoaders.Keys.Where(x => x.IsActive);
        #endregion
        #region Overrides
        /// <summary>
        /// Linear search by server id; yields null when no loaded account has that id.
        /// </summary>
        protected override IMessagingDataProvider GetDataProvider(string serverId) => _serverLoaders.Where(x => x.Key.Id == serverId).Select(x=>x.Value.WebClient).FirstOrDefault();

        private void GarlatiaTrackerOnAreasChanged(bool forceUiUpdate)
        {
            UpdateZones();
        }
        
        /// <summary>
        /// Replaces Zones with the full names of all stored locations, then raises the
        /// chats-updated notification; returns false when there is no location storage or the
        /// refresh throws, which is logged.
        /// </summary>
        private bool UpdateZones()
        {
            try
            {
                if (_garlatiaStorage == null)
                    return false;

                //update zones
                Zones = _garlatiaStorage.Locations.Select(x => x.FullName).ToList();
                OnChatsUpdated();
                return true;
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", ex);
                return false;
            }
        }

        /// <summary>
        /// Sets the account's username on the event args before the base handler runs; any
        /// exception from the lookup is logged and the base handler is skipped, so that event goes
        /// no further.
        /// </summary>
        protected override void Storage_MessageReceived(object sender, NewMessagesEventArgs e)
        {
            try
            {
                var server = _serverManagement.GetAccountById(e.ServerId);
                e.ServerUser = server.Username;
                
                base.Storage_MessageReceived(sender, e);
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", ex);
            }
        }
        #endregion
        /// <summary>
        /// First drops entries whose account is inactive or whose client reports the account token
        /// unsupported, then adds a fresh client and scheduler for each new active account whose
        /// client supports its token. Kept entries retain their scheduler and push flag. An
        /// exception stops the pass with the changes made so far kept.
        /// </summary>
        public async Task UpdateServersList()
        {
            try
            {
                var activeServers = _serverManagement.Accounts.Where(x => x.IsActive).ToList();

                //remove inactive
                foreach (var x in _serverLoaders)
                {
                    if (!activeServers.Contains(x.Key)
                        || !(await x.Value.WebClient.IsSupported(x.Key.LifeToken)))
                        _serverLoaders.TryRemove(x.Key, out ServerInfo r);
                }

                //add active
                foreach (var acc in activeServers.Except(_serverLoaders.Keys).ToList())
                {
                    var webClient = new MessagingWebClient(acc.Authenticator, acc.RegistryService);

                    if (await webClient.IsSupported(acc.LifeToken))
                        _serverLoaders[acc] = new ServerInfo(webClient, new ElvaTo.Core.RequestScheduler());
                }
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", ex);
            }
        }

        /// <summary>
        /// True only with a configured Firebase token and a matching entry whose PushDisabled is
        /// false; an unknown id yields null, which counts as disabled.
        /// </summary>
        public bool IsPushEnabled(string serverId)
        {
            return !(string.IsNullOrEmpty(AppConfiguration.Config.FirebaseToken)
                || _serverLoaders.Where(x=>x.Key.Id == serverId).Select(x => x.Value).FirstOrDefault()?.PushDisabled != false);
        }

        /// <summary>
        /// Downloads only messages from the account's last stored update onward.
        /// </summary>
        public async Task SyncMessagesFor(TaldaTec account, CancellationToken token = new CancellationToken())
        {
            var lastDate = await Storage.GetLastUpdate(account.Id);

            await RequestMessages(account.Id, new global::Messaging.Shared.Parameters.DownloadMessagesParameters() { From = lastDate }, token);
        }

        public async Task SyncChatsFor(TaldaTec account, CancellationToken token)
        {
            await UpdateChats(account.Id, token);
        }

        /// <summary>
        /// Returns false when in background and no account allows background messaging; otherwise
        /// every account, not only those allowing it, gets a chats-then-messages sync queued and
        /// not awaited. Returns true after queuing, even when an exception was logged.
        /// </summary>
        public bool SyncMessages(CancellationToken token = new CancellationToken())
        {
            try
            {
                if (_serverLoaders == null)
                    return false;

                if (!App.IsInForeground && !_serverLoaders.Any(x=>x.Key.AllowBackgroundMessagingService))
                    return false;

                foreach(var kvp in _serverLoaders)
                    kvp.Value.Scheduler.RequestLoading(ServerHealthManager.Features.Messaging, kvp.Key, async (account) =>
                    {
                        // Both steps take the account's LifeToken as their cancellation token.
                        await SyncChatsFor(account, account.LifeToken);
                        await SyncMessagesFor(account, account.LifeToken);
                    }).SafeRun();
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", ex);
            }

            return true;
        }

        protected override void PopulateMessageContext(Message message)
        {
            base.PopulateMessageContext(message);

            // Without device-info plugin support, id and display name both fall back to idiom and
            // platform, e.g. "Phone - Android".
            message.DeviceID = Plugin.DeviceInfo.CrossDeviceInfo.IsSupported ? Plugin.DeviceInfo.CrossDeviceInfo.Current.Id : $"{Xamarin.Forms.Device.Idiom} - {Xamarin.Forms.Device.RuntimePlatform}";
            message.DeviceDisplayName = Plugin.DeviceInfo.CrossDeviceInfo.IsSupported ? Plugin.DeviceInfo.CrossDeviceInfo.Current.Manufacturer + " " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Version + " " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Model : $"{Xamarin.Forms.Device.Idiom} - {Xamarin.Forms.Device.RuntimePlatform}";
            
            message.LocationID = _garlatiaStorage?.MostPertinentLocation?.FullName;
            message.CultureName = ElvaTo.Resources.AppResources.Culture?.Name;
        }

        /// <summary>
        /// Unhooks the areas handler first so the location storage stops calling into a disposed
        /// provider.
        /// </summary>
        public override void Dispose()
        {
            if (_garlatiaStorage != null)
                _garlatiaStorage.AreasChanged -= GarlatiaTrackerOnAreasChanged;
            
            base.Dispose();
        }

        /// <summary>
        /// Per-account bundle of the download client, the scheduler its syncs are queued on, and a
        /// push flag that defaults to false.
        /// </summary>
        private class ServerInfo
        {
            public ServerInfo(IMessagingDataProvider webClient, RequestScheduler scheduler)
            {
                WebClient = webClient;
                Scheduler = scheduler;
            }

            public IMessagingDataProvider WebClient { get; }
            public RequestScheduler Scheduler { get; }
            public bool PushDisabled { get; set; }
        }
    }
}
