/*
 * Polls stored trend history for every trend subscription on a timer and passes the results on as
 * trend values. StartPolling computes each poll window, and RequestTrendHistory groups the
 * subscriptions by account and hands each group to that account's scheduler. Inside the scheduler
 * callback, each subscription is re-subscribed if needed and then polled. Each returned value
 * moves that variable's next start time forward and is merged into a per-variable cache, and the
 * part of the cache inside the requested window is emitted. The error callback marks a whole group
 * Broken on an invalid-id error, so the next poll re-subscribes it.
 */
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Exceptions;
using ElvaTo.Models;
using ElvaTo.Trend.Interfaces;
using ElvaTo.WebClient.Const;
using ElvaTo.WebServices.HistoricalData;
using ElvaTo.WebServices.HistoricalData.Models.Trend;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.Trend.Dependencies
{
    public class HistoricalTrendProvider : BaseProvider<TrendVariableSubscription, TrendValue>, IHistoricalTrendProvider
    {
        /// <summary>
        /// There is one web client per account, created on first use and reused by the subscribe,
        /// unsubscribe and poll calls.
        /// </summary>
        private readonly ConcurrentDictionary<TaldaTec, IHistoricalDataWebClient> _webClients = new ConcurrentDictionary<TaldaTec, IHistoricalDataWebClient>();
        /// <summary>
        /// This holds, per variable name, every value received so far, kept distinct and sorted by
        /// timestamp, so that overlapping poll windows do not produce duplicates.
        /// </summary>
        private ConcurrentDictionary<string, List<TrendValue>> historicalCache = new ConcurrentDictionary<string, List<TrendValue>>();

        protected override string Tag => "[HISTORICALDATA]";

        private IHistoricalDataWebClient GetWebClient(TaldaTec account)
        {
            return _webClients.GetOrAdd(account,
                (@event => new HistoricalDataWebClient(@event.Authenticator, @event.RegistryService)));
        }

        /// <summary>
        /// The value returned here becomes the subscription id that PollTrend and UnSubscribeTrend
        /// later use.
        /// </summary>
        protected override async Task<string> Subscribe(TrendVariableSubscription subscription)
        {
            return await GetWebClient(subscription.Account).SubscribeTrend(subscription.TrendRequestParameters,
                subscription.Account.LifeToken);
        }

        protected override async Task<bool> Unsubscribe(TrendVariableSubscription subscription)
        {
            return await GetWebClient(subscription.Account)
                .UnSubscribeTrend(subscription.SubscriptionId, subscription.Account.LifeToken);
        }

        /// <summary>
        /// The polling interval is thirty times the configured update period; for example, a
        /// VarUpdatePeriod of 2 gives 60 seconds.
        /// </summary>
        public int UpdateIntervalInSeconds => AppConfiguration.Config.VarUpdatePeriod * 30;

        /// <summary>
        /// This is the start of the current poll window; it stays default until the first poll sets
        /// it.
        /// </summary>
        private DateTime _latestTimeStamp;
        /// <summary>
        /// Keyed by variable name, this holds the newest received timestamp plus one millisecond,
        /// which is where that variable's next request should begin.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _latestTimeStamps = new ConcurrentDictionary<string, DateTime>();

        public void StartPolling()
        {
            RunTask(UpdateIntervalInSeconds, () =>
            {
                Messager.LogTrace(Tag, "POLLING DATA");
                // The first poll reaches back one polling interval; after that each poll starts
                // just past the oldest of the newest timestamps received per variable.
                if (!_latestTimeStamps.IsEmpty)
                    _latestTimeStamp = _latestTimeStamps.Values.Min();
                // Taking the minimum lets the slowest variable decide the start, so none of them
                // misses values, and repeats for faster variables are absorbed by the cache. With
                // VarUpdatePeriod 2, the very first window is the last 60 seconds.
                if (_latestTimeStamp == default)
                    _latestTimeStamp = DateTime.Now.AddSeconds(-AppConfiguration.Config.VarUpdatePeriod * 30);
                RequestTrendHistory(_latestTimeStamp, DateTime.Now);
            });
        }

        public void StopPolling()
        {
            StopTask();
        }



        /// <summary>
        /// The new values are merged with the cached ones, and duplicates, as judged by
        /// TrendValueComparer, are removed. The result is sorted by time and stored, and only
        /// values inside the inclusive begin–end window are returned. For example, with a cache of
        /// 10:00 and 10:01, new values 10:01 and 10:02, and a window of 10:01–10:02, the stored
        /// list is 10:00–10:02 and the returned list is 10:01 and 10:02.
        /// </summary>
        private List<TrendValue> UpdateCache(string variable, DateTime begin, DateTime end, List<TrendValue> values)
        {
            if (!historicalCache.TryGetValue(variable, out var cachedValues))
            {
                cachedValues = values;
            }
            else
            {
                cachedValues = cachedValues.Concat(values).ToList();
            }

            cachedValues = cachedValues.Distinct(Singleton<TrendValue.TrendValueComparer>.Instance).OrderBy(x => x.Timestamp).ToList();

            historicalCache[variable] = cachedValues;

            return cachedValues.Where(x => x.Timestamp >= begin && x.Timestamp <= end).ToList();
        }

        public void RequestTrendHistory(DateTime begin, DateTime end, CancellationToken? token = null)
        {
            if (Subscriptions == null) return;
            // A default begin or end means that no window has been set, so nothing is requested.
            if (begin == default || end == default) return;
            // Grouping by account gives a single scheduler request per account, covering all of
            // its subscriptions.
            var groupsByAccount = Subscriptions.Values.GroupBy(x => x.Account);


            Messager.LogDebug(Tag, $"Subscriptions count = {Subscriptions.Count}");
            foreach (var group in groupsByAccount)
            {
                var subscriptions = group.ToList();
                // The first callback polls each subscription in turn; the second runs when loading
                // fails for this account.
                FindScheduler(group.Key.Id).RequestLoading(ServerHealthManager.Features.HistoricalData, group.Key, async endpoint =>
                {
                    foreach (TrendVariableSubscription subscription in subscriptions)
                    {
                        // A subscription with no id or a Broken status is re-subscribed before it
                        // is polled.
                        if (subscription.Status == SubscriptionStatus.Broken ||
                            string.IsNullOrEmpty(subscription.SubscriptionId))
                            await Resubscribe(subscription);

                        // The token is chosen in this order: the explicit argument, then the
                        // account's LifeToken, then none.
                        CancellationToken cancellationToken = token ?? subscription.Account?.LifeToken ?? default;
                        Messager.LogDebug(Tag, $"REQUEST DATA: from {begin.TimeOfDay} to {end.TimeOfDay}. Last={_latestTimeStamp.TimeOfDay}");
                        TrendPollSubscriptionResult result = await GetWebClient(subscription.Account)
                            .PollTrend(subscription.SubscriptionId, begin.ToUniversalTime(), end.ToUniversalTime(), cancellationToken);
                        // Returning here ends the whole callback, so the remaining subscriptions
                        // in this group are not polled and nothing more is emitted.
                        if (cancellationToken.IsCancellationRequested)
                            return;
                        try
                        {
                            if (result?.ReplyData != null)
                            {
                                foreach (var historicalResult in result.ReplyData)
                                {
                                    historicalResult.Timestamp = historicalResult.Timestamp.ToLocalTime();
                                    // Each variable's next start is one millisecond after its newest
                                    // value so that value is not asked for again.
                                    DateTime nextStamp = historicalResult.Timestamp.AddMilliseconds(1);
                                    // The update keeps whichever stamp is later. For example, if
                                    // 10:05:00.001 is already stored and a value at 10:04:59
                                    // arrives, 10:05:00.001 stays.
                                    _latestTimeStamps.AddOrUpdate(subscription.TrendRequestParameters.VariableName, nextStamp,
                                        (key, old) => old < nextStamp ? nextStamp : old);
                                    historicalResult.VariableName = subscription.TrendRequestParameters.VariableName;
                                }
                            }

                            // What is emitted is the cached slice for the requested window, so
                            // values from earlier polls that fall inside the window are sent again
                            // along with the new ones.
                            OnValuesReceived(UpdateCache(subscription.TrendRequestParameters.VariableName, begin, end,
                                result.ReplyData));
                        }
                        catch (Exception exception)
                        {
                            // An exception is logged and then the loop goes on to the group's next
                            // subscription.
                            Messager.LogWarn(Tag, exception);
                        }
                    }
                }, async (endpoint, ex) =>
                {
                    Messager.LogWarn(Tag, $"RequestHistoricalTrends error: {ex.Message}");
                    // Only an invalid-id error marks the group's subscriptions Broken; any other
                    // error is only logged.
                    if (ex is BrareTec svEx && svEx.Result == ResultCode.E_InvalidId)
                    {
                        foreach (TrendVariableSubscription subscription in subscriptions)
                        {
                            subscription.Status = SubscriptionStatus.Broken;
                        }
                    }

                    // Awaiting Task.Yield gives this async lambda an await to run.
                    await Task.Yield();
                }).SafeRun();
            }
        }
    }
}
