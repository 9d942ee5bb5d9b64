/*
 * Keeps one alarming provider per server account, keyed by the account object, and turns storage
 * "alarms handled" events into one AlarmsReceived event per alarm source. Sync schedules
 * PollOrSubscribe on each server's provider. A poll failure other than the ignore or unauthorized
 * cases falls back to fetching the server's notification configuration, registering it with Add,
 * recording whether push is off for that server, and polling again. UpdateServersList brings the
 * dictionary in line with the active accounts and each provider's IsSupported check, disposing the
 * entries it drops. The single-server constructor seeds one entry whose subscription ID is built
 * from the configured push token.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using ElvaTo;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Alarming.Interfaces;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.Exceptions;
using ElvaTo.Models;
using ElvaTo.WebServices.RealtimeAlarm.Models;

namespace ElvaTo.Alarming.Inbox.Dependencies
{
    public class AlarmingNotificationProvider : IMultiServerAlarmingProvider, IDisposable
    {
        private const string TAG = "[ALARMING]";

        /// <summary>
        /// Only the single-server constructor sets this; when true, new providers get an ID from
        /// GetSubscriptionID, otherwise they get null.
        /// </summary>
        private readonly bool _useDefaultSubscription;

        /// <summary>
        /// Pairs a server's provider with a flag that PollOrSubscribe sets when the server's
        /// configuration has push off; IsPushEnabled reads the flag.
        /// </summary>
        private class ServerInfo : IDisposable
        {
            public ServerInfo(IAlarmingProvider baseProvider)
            {
                BaseProvider = baseProvider;
            }
            public IAlarmingProvider BaseProvider { get; }

            public bool PushDisabled { get; set; }

            public void Dispose()
            {
                (BaseProvider as IDisposable)?.Dispose();
            }

        }

        public event EventHandler<NewAlarmsEventArgs> AlarmsReceived;


        private readonly IAlarmingStorage _storage;
        private readonly IAccountManagement _serverManagement;

        /// <summary>
        /// Chains to the parameterless constructor first, so _storage and its event hook are set
        /// before the provider is built. Because the flag was just set to true, an ID is always
        /// requested here, and it is null when no push token is configured.
        /// </summary>
        public AlarmingNotificationProvider(TaldaTec server) : this()
        {
            _useDefaultSubscription = true;
            _serverLoaders[server] = new ServerInfo(new AlarmingStorageProvider(
                server,
                             _useDefaultSubscription ? GetSubscriptionID(server) : null, _storage));
        }

        public AlarmingNotificationProvider() : this(Net.Shared.Kernel.Get<IAlarmingStorage>(true), Net.Shared.Kernel.Get<IAccountManagement>(true))
        {

        }

        /// <summary>
        /// Keyed by account object; lookups by server ID scan every entry and take the first match.
        /// </summary>
        private ConcurrentDictionary<TaldaTec, ServerInfo> _serverLoaders = new ConcurrentDictionary<TaldaTec, ServerInfo>();
        public AlarmingNotificationProvider(IAlarmingStorage storage, IAccountManagement serverManagement)
        {
            _storage = storage;
            _storage.AlarmsHandled += _storage_AlarmsHandled;
            _serverManagement = serverManagement;
        }


        /// <summary>
        /// Example: alarms with SourceIds A, A, B raise two events, one for A with two alarms and
        /// one for B with one.
        /// </summary>
        private void _storage_AlarmsHandled(object sender, List<Alarm> e)
        {
            foreach (var group in e.GroupBy(x => x.SourceId))
                AlarmsReceived?.Invoke(this, new NewAlarmsEventArgs(group.Key, group));
        }


        /// <summary>
        /// Inactive accounts stay in the dictionary until UpdateServersList removes them, but they
        /// are hidden here.
        /// </summary>
        public IEnumerable<TaldaTec> Servers => _serverLoaders.Keys.Where(x => x.IsActive);

        /// <summary>
        /// The token's UTF-8 bytes are Base64-encoded and prefixed with the server ID and a pipe,
        /// giving "&lt;serverId&gt;|&lt;base64&gt;"; with no token configured the result is null.
        /// </summary>
        private string GetSubscriptionID(TaldaTec server)
        {
            string fbToken = null;
            if (!string.IsNullOrEmpty(AppConfiguration.Config.FirebaseToken))
            {
                fbToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(AppConfiguration.Config.FirebaseToken));
            }
            if (!string.IsNullOrEmpty(fbToken))
            {
                return server.Id + "|" + fbToken;
            }
            return null;
        }

        /// <summary>
        /// Returns null when no entry matches; the public methods then return without doing
        /// anything.
        /// </summary>
        protected IAlarmingProvider GetProvider(string serverId) => _serverLoaders.Where(x => x.Key.Id == serverId).Select(x => x.Value.BaseProvider).FirstOrDefault();




        public async Task SubscribeToPush(string serverId)
        {
            var provider = GetProvider(serverId);
            if (provider == null)
                return;

            Messager.LogDebug(TAG, $"Remote push notifications: subscribing... serverId={serverId}");
            var filter = await provider.GetNotificationConfiguration();
            filter.RefreshPeriod = 0;  //No need to poll here, as push is on


            // Thrown after the configuration is fetched but before Add, so nothing is registered
            // when push or notifications are off.
            if (!filter.PushEnabled || !filter.NotificationsEnabled)
                throw new Exception("Push disabled on server");

            await provider.Add(filter);
        }

        public async Task UnsubscribeFromPush(string serverId)
        {
            var provider = GetProvider(serverId);
            if (provider == null)
                return;

            await provider.Remove();
        }

        public Task UnsubscribeAll()
        {
            // Removes the registrations on all servers at once; a null provider adds a completed
            // task. The returned task faults if any Remove fails.
            return Task.WhenAll(_serverLoaders.Values.Select(x => x.BaseProvider?.Remove() ?? Task.CompletedTask));
        }

        public async Task PollOrSubscribe(string serverId)
        {
            var provider = GetProvider(serverId);
            if (provider == null)
                return;

            try
            {
                await provider.Poll();
            }
            catch (Net.Shared.Exceptions.IgnoreException)
            {
                // Ignore and unauthorized errors are rethrown as they are, so they skip the
                // subscribe fallback; the push handler reacts to the unauthorized case.
                throw;
            }
            catch (SvUnauthorizedException)
            {
                Messager.LogDebug(TAG, "Poll unauthorized");
                throw;
            }
            catch (Exception ex)
            {
                try
                {
                    Messager.LogDebug(TAG, "Poll failed: " + ex.Message);
                    Messager.LogDebug(TAG, "Alarm notifications: subscribing... serverId=" + serverId);

                    //After failing to poll, we try to subscribe to realtime push or refresh the recurring poll schedule

                    var filter = await provider.GetNotificationConfiguration();
                    if (!filter.NotificationsEnabled)
                    {
                        Messager.LogDebug(TAG, "Alarm notifications are disabled on the server... serverId=" + serverId);
                        return;
                    }

                    // Unlike SubscribeToPush, RefreshPeriod keeps the server's value, and a
                    // configuration with push off is still added.
                    var subscriptionID = await provider.Add(filter);

                    var cInfo = _serverLoaders.Where(x => x.Key.Id == serverId).Select(x => x.Value)
                        .FirstOrDefault();
                    // Recording the flag makes IsPushEnabled report false for servers whose
                    // configuration has push off.
                    if (cInfo != null)
                        cInfo.PushDisabled = !filter.PushEnabled;

                    Messager.LogDebug(TAG, "Alarm notifications: subscribed: " + subscriptionID);

                    // Polls a second time after registering; if this or any earlier fallback step
                    // fails, the inner catch logs it and rethrows.
                    await provider.Poll();
                }
                catch (Exception ssex)
                {
                    Messager.LogDebug(TAG, $"GetNotificationConfiguration: {ssex}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns false only when there are no loaders, or when the app is in the background and
        /// no server allows background alarming. Otherwise it returns true, even if scheduling
        /// threw, which is only logged. Polls are handed to each provider's Schedule and not
        /// awaited.
        /// </summary>
        public bool Sync()
        {
            try
            {
                if (_serverLoaders == null)
                    return false;

                //Skip poll if not in foreround and nothing really to do (in the background)
                if (!App.IsInForeground && !_serverLoaders.Any(x => x.Key.AllowBackgroundAlarmingService))
                    return false;


                foreach (var sl in _serverLoaders)
                {
                    sl.Value.BaseProvider.Schedule(() => PollOrSubscribe(sl.Key.Id));
                }
            }
            catch (Exception ex)
            {
                Messager.LogWarn(TAG, ex);
            }
            return true;
        }

        /// <summary>
        /// Runs in two passes. The first removes and disposes entries whose account is no longer
        /// active or whose provider reports unsupported; the second adds providers for active
        /// accounts that are missing, disposing any that report unsupported. Exceptions are only
        /// logged, so a failure partway leaves the dictionary partly updated.
        /// </summary>
        public async Task UpdateServersList()
        {
            try
            {
                var activeServers = _serverManagement.Accounts.Where(x => x.IsActive).ToList();

                foreach (var aServer in _serverLoaders)
                {
                    // Contains and Except compare accounts using the account type's equality
                    // against the dictionary keys.
                    if (!activeServers.Contains(aServer.Key) || !await aServer.Value.BaseProvider.IsSupported())
                    {
                        if (_serverLoaders.TryRemove(aServer.Key, out var si))
                        {
                            si.Dispose();
                        }
                    }
                }

                foreach (var acc in activeServers.Except(_serverLoaders.Keys).ToList())
                {
                    var baseProvider = new AlarmingStorageProvider(acc, _useDefaultSubscription ? GetSubscriptionID(acc) : null, _storage);
                    if (await baseProvider.IsSupported())
                        _serverLoaders[acc] = new ServerInfo(baseProvider);
                    else
                        baseProvider.Dispose();
                }
            }
            catch (Exception ex)
            {
                Messager.LogWarn(TAG, ex);
            }
        }

        /// <summary>
        /// Push counts as enabled only when a token is configured, the server has an entry, and
        /// PollOrSubscribe has not flagged it; a server that has not gone through the fallback
        /// reports true.
        /// </summary>
        public bool IsPushEnabled(string serverId)
        {
            if (string.IsNullOrEmpty(AppConfiguration.Config.FirebaseToken))
                return false;
            var cInfo = _serverLoaders.Where(x => x.Key.Id == serverId).Select(x => x.Value)
                .FirstOrDefault();

            return cInfo != null && !cInfo.PushDisabled;
        }


        /// <summary>
        /// Unhooks from storage first so this instance raises no more events, then disposes every
        /// server's provider.
        /// </summary>
        public void Dispose()
        {
            if (_storage != null)
                _storage.AlarmsHandled -= _storage_AlarmsHandled;

            foreach (var val in _serverLoaders.Values)
            {
                val.Dispose();
            }
        }
    }
}
