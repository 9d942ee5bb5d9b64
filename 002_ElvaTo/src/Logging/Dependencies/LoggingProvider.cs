/*
 * Supplies log entries from the historical-data service to subscribers, using the shared base
 * provider for subscription bookkeeping and value delivery. Web clients are created lazily for
 * each account and reused. StartPolling repeatedly runs RequestLogs, which groups subscriptions by
 * account and hands each group to that account's scheduler. Each subscription is then polled for
 * entries newer than the last one it received. New entries and failed attempts alike end in
 * OnValuesReceived, while errors are either turned into a resubscribe on the next poll or raised
 * through LogError.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using ElvaTo.Core;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Logging.Const;
using ElvaTo.Logging.Interfaces;
using ElvaTo.Logging.Models;
using ElvaTo.Models;
using ElvaTo.VariableDetails.Dependencies;
using ElvaTo.WebServices.HistoricalData;
using ElvaTo.WebServices.HistoricalData.Models.Log;
using ElvaTo.WebServices.RealTimeData;

namespace ElvaTo.Logging.Dependencies
{
    public class LoggingProvider : Core.BaseProvider<LogProviderSubscription, LogValue>, ILoggingProvider
    {
        protected override string Tag => "[LOGGING]";

        /// <summary>
        /// One client per account, created on first use and shared by subscribe, unsubscribe and
        /// polling calls.
        /// </summary>
        private readonly ConcurrentDictionary<TaldaTec, IHistoricalDataWebClient> _webClients = new ConcurrentDictionary<TaldaTec, IHistoricalDataWebClient>();
        private readonly ConcurrentDictionary<TaldaTec, IRealTimeDataWebClient> _rtdWebClients = new ConcurrentDictionary<TaldaTec, IRealTimeDataWebClient>();

        public event EventHandler<LogProvidererError> LogError;

        private IRealTimeDataWebClient GetRtdWebClient(TaldaTec account)
        {
            return _rtdWebClients.GetOrAdd(account, (x) => new RealTimeDataWebClient(x.Authenticator, x.RegistryService));
        }

        private IHistoricalDataWebClient GetWebClient(TaldaTec account)
        {
            return _webClients.GetOrAdd(account, (x) => new HistoricalDataWebClient(x.Authenticator, x.RegistryService));
        }

        protected override async Task<string> Subscribe(LogProviderSubscription subscription)
        {
            return await GetWebClient(subscription.Account)
                .Subscribe(subscription.Filter, subscription.Account?.LifeToken ?? CancellationToken.None);
        }

        protected override async Task<bool> Unsubscribe(LogProviderSubscription subscription)
        {
            return await GetWebClient(subscription.Account)
                .UnSubscribe(subscription.SubscriptionId, subscription.Account?.LifeToken ?? CancellationToken.None);
        }

        /// <summary>
        /// Loads the server's log property configuration and appends the names that match a
        /// LogProperty value to the filter; Subscribe sends that filter, so this has to run before
        /// subscribing to take effect. Calling it twice adds the names twice.
        /// </summary>
        public async Task InitDisplayedProperties(LogProviderSubscription subscription)
        {
            var rtdWebClient = GetRtdWebClient(subscription.Account);
            using (var varDetailPropertiesLoader = new VariableConfigurationLoader(rtdWebClient))
            {
                var properties = await varDetailPropertiesLoader.GetLogProperties(subscription.Account?.LifeToken ?? CancellationToken.None);
                // TryParse only filters the names, case-insensitively; the original string is
                // kept, not the parsed value.
                var sublogProperties = properties?.General?.Select(x => x.Property.ToString()).Where(x => Enum.TryParse(x, true, out LogProperty res)).ToList();
                if (sublogProperties != null)
                    subscription.Filter.Properties.AddRange(sublogProperties);
            }            
        }

        public void StartPolling()
        {
            // The polling interval is the same configured value used for foreground alarm polling.
            RunTask(AppConfiguration.Config.AlarmsForegroundPollingInterval, RequestLogs);
        }

        public void RequestLogs()
        {
            if (Subscriptions == null)
                return;

            // Grouping by account lets each account's scheduler load all of its subscriptions in
            // one request, gated on the historical-data feature.
            foreach (var logListSubscriptions in Subscriptions.Values.GroupBy(x => x.Account))
            {
                // The group is copied to a list so that the callbacks, which run later, work on
                // the subscriptions present when the request was scheduled.
                var subscriptions = logListSubscriptions.ToList();
                FindScheduler(logListSubscriptions.Key.Id)
                    .RequestLoading(ServerHealthManager.Features.HistoricalData, logListSubscriptions.Key, async (account) =>
                    {
                        Messager.LogDebug(Tag, "RequestLogs for " + account?.Alias);
                        foreach (var subscription in subscriptions)
                        {
                            await RequestLogs(subscription);
                        }
                    }, async (endpoint, ex) =>
                    {
                        Messager.LogDebug(Tag, "RequestLogs error: " + ex.Message);
                        // An invalid-id result means the server no longer knows the subscription;
                        // marking it Broken makes the next poll resubscribe instead of raising an
                        // error.
                        if (ex is Exceptions.BrareTec svEx && svEx.Result== WebClient.Const.ResultCode.E_InvalidId)
                        {
                            foreach (var s in subscriptions)
                            {
                                s.Status = SubscriptionStatus.Broken;
                            }
                        }
                        else
                        {
                            foreach (var subscription in subscriptions)
                            {
                                LogError?.Invoke(this, new LogProvidererError(subscription.Filter.LogListName, ex));
                            }
                        }

                        // An empty list is still delivered so listeners hear back after a failed
                        // attempt, just as after an empty poll.
                        OnValuesReceived(new List<LogValue>());
                        await Task.Yield();
                    }).SafeRun();
            }
        }

        public async Task<bool> RequestLogs(LogProviderSubscription subscription)
        {
            // A broken subscription, or one that has no server id yet, gets a fresh server
            // subscription before it is polled.
            if (subscription.Status == SubscriptionStatus.Broken 
                || string.IsNullOrEmpty(subscription.SubscriptionId))
            {
                await Resubscribe(subscription);
            }

            // The window starts at the last received entry, or at Begin on the first poll, and
            // ends now for a running subscription or at End otherwise; both ends are sent in UTC.
            var logs = await GetWebClient(subscription.Account)
                .PollLogs(subscription.SubscriptionId,
                    (subscription.LatestLogEntry ?? subscription.Begin).ToUniversalTime(),
                    subscription.Running ? DateTime.UtcNow : subscription.End.ToUniversalTime(),
                    subscription.Account?.LifeToken ?? CancellationToken.None);

            if (logs?.Values == null || logs.Values.Length == 0)
            {
                OnValuesReceived(new List<LogValue>());
                return false;
            }

            foreach (var value in logs.Values)
            {
                // Each entry is tagged with its account, which the cell view models take in their
                // constructor.
                value.Account = subscription.Account;
            }

            // One second is added so the next poll starts after the newest entry: if the newest
            // entry is at 10:00:05, the next window starts at 10:00:06 and does not fetch it
            // again.
            subscription.LatestLogEntry = logs.Values.Max(x => x.Timestamp.ToLocalTime());
            if (subscription.LatestLogEntry != null)
                subscription.LatestLogEntry = subscription.LatestLogEntry.Value.AddSeconds(1);

            OnValuesReceived(logs.Values != null ? logs.Values.ToList() : new List<LogValue>());
            return true;
        }

        /// <summary>
        /// Errors from the base registration are raised as LogError for the list and reported as
        /// false instead of being thrown.
        /// </summary>
        public override async Task<bool> AddSubscription(LogProviderSubscription subscription)
        {
            try
            {
                return await base.AddSubscription(subscription);
            }
            catch (Exception ex)
            {
                LogError?.Invoke(this, new LogProvidererError(subscription.Filter.LogListName, ex));
                return false;
            }
        }

        /// <summary>
        /// Clearing LatestLogEntry makes the first poll after the change start again from Begin.
        /// The existing subscriptions are removed before the new one is added through the base
        /// method, so any failure shows up only as a LogError.
        /// </summary>
        public async Task ChangeSubscription(LogProviderSubscription subscription)
        {
            try
            {
                subscription.LatestLogEntry = null;
                await RemoveSubscriptions();
                await base.AddSubscription(subscription);
            }
            catch (Exception e)
            {
                LogError?.Invoke(this, new LogProvidererError(subscription.Filter.LogListName, e));
            }
        }
    }

    /// <summary>
    /// Error payload for LogError: the message from an inner exception wins over the outer one, so
    /// an outer "Request failed" that wraps "Timeout" becomes "Logservice error: Timeout".
    /// </summary>
    public class LogProvidererError
    {
        public LogProvidererError(string listname, Exception ex)
        {
            LogListName = listname;
            Error = "Logservice error: " + (ex.InnerException != null ? (ex.InnerException.Message) : ex.Message);
        }
        
        public string LogListName { get; set; }
        public string Error { get; set; }
    }
}
