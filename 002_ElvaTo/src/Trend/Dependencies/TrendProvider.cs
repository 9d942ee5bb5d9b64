/*
 * Polls live variable values for every real-time subscription on a timer and turns them into trend
 * points. RequestTrends groups the subscriptions by account and hands each group to that account's
 * scheduler, which re-subscribes broken subscriptions and then polls each one. Each polling result
 * gives its first value, converted to a double and recorded as the latest value for its variable.
 * A point is added only when its batch timestamp is newer than the provider-wide mark captured
 * before the groups run. Each group's points are emitted together, and on an invalid-id error the
 * group's subscriptions are marked Broken so the next cycle re-subscribes them.
 */
using System;
using ElvaTo.Core;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo.Models;
using ElvaTo.WebServices.RealTimeData;
using ElvaTo.WebServices.RealTimeData.Models;
using Net.Shared.Helpers;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Exceptions;
using ElvaTo.Trend.Interfaces;
using ElvaTo.WebServices.HistoricalData.Models.Trend;
using ElvaTo.WebClient.Const;

namespace ElvaTo.Trend.Dependencies
{
    public class TrendProvider : BaseProvider<VariableSubscription, TrendValue>, ITrendProvider
    {
        /// <summary>
        /// The web clients are cached per account and created on first use.
        /// </summary>
        private readonly ConcurrentDictionary<TaldaTec, IRealTimeDataWebClient> _webClients = new ConcurrentDictionary<TaldaTec, IRealTimeDataWebClient>();
        /// <summary>
        /// The latest numeric value per variable name is kept here, overwritten on every poll.
        /// </summary>
        private readonly ConcurrentDictionary<string, double> _latestRuntimeValues = new ConcurrentDictionary<string, double>();

        /// <summary>
        /// This holds the newest batch timestamp seen so far; all account groups share it.
        /// </summary>
        private DateTime _latestTimeStamp;

        private IRealTimeDataWebClient GetWebClient(TaldaTec account)
        {
            return _webClients.GetOrAdd(account,
                (@event => new RealTimeDataWebClient(@event.Authenticator, @event.RegistryService)));
        }

        protected override string Tag => "[REALTIMEDATA]";

        /// <summary>
        /// The subscription id is returned, or null when the service returns no response.
        /// </summary>
        protected override async Task<string> Subscribe(VariableSubscription subscription)
        {
            return (await GetWebClient(subscription.Account).Subscribe(subscription.VariableRequestParameters,
                subscription.Account?.LifeToken ?? default))?.subscriptionId;
        }

        protected override async Task<bool> Unsubscribe(VariableSubscription subscription)
        {
            return await GetWebClient(subscription.Account)
                .UnSubscribe(subscription.SubscriptionId, subscription.Account?.LifeToken ?? default);
        }


        public void StartPolling()
        {
            // Unlike the historical provider, this polls at the configured update period itself,
            // with no multiplier.
            RunTask(AppConfiguration.Config.VarUpdatePeriod, RequestTrends);
        }

        public void StopPolling()
        {
            StopTask();
        }

        public void RequestTrends()
        {
            if (Subscriptions == null) return;
            // Each account group collects and sends only its own values.
            DateTime previousTimeStamp = _latestTimeStamp;
            // Each account gets its own scheduler request, with its own callbacks for loading and
            // for errors.
            foreach (var group in Subscriptions.Values.GroupBy(x => x.Account))
            {
                var subscriptions = group.ToList();
                FindScheduler(group.Key.Id).RequestLoading(ServerHealthManager.Features.RealTimeData, group.Key,
                    async (account) =>
                    {
                        // Points are gathered across all of the group's subscriptions and emitted
                        // once at the end.
                        List<TrendValue> trendValues = new List<TrendValue>();
                        foreach (VariableSubscription subscription in subscriptions)
                        {
                            // A subscription with no id or a Broken status is re-subscribed before
                            // it is polled.
                            if (subscription.Status == SubscriptionStatus.Broken ||
                                string.IsNullOrEmpty(subscription.SubscriptionId))
                                await Resubscribe(subscription);

                            List<RealTimePollingResult> pollingResults = await
                                GetWebClient(subscription.Account).PollVariables(subscription.SubscriptionId,
                                    subscription.Account?.LifeToken ?? default);

                            // A null or empty poll result is skipped without touching the
                            // timestamps.
                            if (pollingResults != null && pollingResults.Any())
                            {
                                try
                                {

                                    // The first available value's timestamp is used for every
                                    // variable in this batch; a batch with no values is skipped.
                                    var firstValue = pollingResults.Select(r => r.Values.FirstOrDefault()).FirstOrDefault(v => v != null);
                                    // The continue statement moves on to the next subscription, so
                                    // this one adds no points.
                                    if (firstValue == null) continue;
                                    DateTime timestamp = firstValue.Timestamp.ToLocalTime();

                                    foreach (RealTimePollingResult data in pollingResults)
                                    {
                                        // Only the first value of each result is used; results
                                        // without values are skipped.
                                        var val = data.Values.FirstOrDefault();
                                        if (val == null) continue;

                                        double valdbl;
                                        try
                                        {
                                            // The value is parsed as a number first; if that
                                            // fails, it is read as a boolean giving 1 or 0. For
                                            // example, "3.5" becomes 3.5 and "true" becomes 1. If
                                            // neither works, the outer catch logs the error and
                                            // the subscription's remaining results are dropped.
                                            valdbl = Convert.ToDouble(val.Value, CultureInfo.InvariantCulture);
                                        }
                                        catch
                                        {
                                            valdbl = Convert.ToBoolean(val.Value, CultureInfo.InvariantCulture) ? 1 : 0;
                                        }

                                        // The first property is used as the variable name for both
                                        // the latest-value map and the point.
                                        var name = val.Properties[0];
                                        UpdateLatestValue(name, valdbl);
                                        // Points are added only when the batch is newer than the
                                        // mark at the start of this poll cycle, so a timestamp
                                        // already sent in an earlier cycle adds nothing.
                                        if (previousTimeStamp < timestamp)
                                        {
                                            trendValues.Add(new TrendValue()
                                            {
                                                Timestamp = timestamp.ToLocalTime(),
                                                Properties = val.Properties.ToList(),
                                                Value = valdbl,
                                                VariableName = name,
                                                RemovePoints = true
                                            });
                                        }
                                    }

                                    // The mark only moves forward, so a later batch with an older
                                    // timestamp cannot pull it back.
                                    if (_latestTimeStamp < timestamp)
                                    {
                                        _latestTimeStamp = timestamp.ToLocalTime();
                                    }
                                }
                                catch (Exception e)
                                {
                                    Messager.LogError(Tag, e);
                                }
                            }
                        }

                        // The list is emitted even when it is empty, for example when no batch was
                        // newer than the mark.
                        OnValuesReceived(trendValues);
                    }, async (endpoint, ex) =>
                    {
                        Messager.LogWarn(Tag, $"RequestTrends error: {ex.Message}");
                        // Only an invalid-id error marks the group's subscriptions Broken, which
                        // triggers re-subscription on the next cycle.
                        if (ex is BrareTec svEx && svEx.Result == ResultCode.E_InvalidId)
                        {
                            foreach (VariableSubscription subscription in subscriptions)
                            {
                                subscription.Status = SubscriptionStatus.Broken;
                            }
                        }

                        // Awaiting Task.Yield gives this async lambda an await to run.
                        await Task.Yield();
                    }).SafeRun();
            }
        }

        private void UpdateLatestValue(string variableName, double latestValue)
        {
            _latestRuntimeValues[variableName] = latestValue;
        }
    }
}
