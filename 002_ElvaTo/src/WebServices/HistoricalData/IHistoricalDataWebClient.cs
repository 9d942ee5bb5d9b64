/*
 * Declares a pingable client for logs and trends. Each has three calls: a subscribe that takes
 * request parameters and returns a string, an unsubscribe that takes a subscriptionId string and
 * returns bool, and a poll that takes a subscriptionId and a begin and end DateTime. GetLogLists
 * returns a list of LogListConfiguration.
 */
using ElvaTo.WebServices.HistoricalData.Models.Log;
using ElvaTo.WebServices.HistoricalData.Models.Trend;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.WebServices.HistoricalData
{
    public interface IHistoricalDataWebClient : IPingableService
    {
        Task<bool> IsSupported(CancellationToken token);

        Task<string> Subscribe(LogRequestParameters filter, CancellationToken token);

        Task<bool> UnSubscribe(string subscriptionId, CancellationToken token);

        Task<LogPollSubscriptionResult> PollLogs(string subscriptionId, DateTime begin, DateTime end, CancellationToken token);

        Task<string> SubscribeTrend(TrendRequestParameters filter, CancellationToken token);

        Task<bool> UnSubscribeTrend(string subscriptionId, CancellationToken token);

        Task<TrendPollSubscriptionResult> PollTrend(string subscriptionId, DateTime begin, DateTime end, CancellationToken token);

        Task<List<LogListConfiguration>> GetLogLists(CancellationToken token);
    }
}
