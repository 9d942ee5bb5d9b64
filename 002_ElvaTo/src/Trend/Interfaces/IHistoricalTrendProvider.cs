/*
 * Declares a historical trend source. It subscribes with TrendVariableSubscription, requests
 * history over a begin and end range, and has a polling switch shown by IsRunning.
 */
using ElvaTo.WebServices.HistoricalData.Models.Trend;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace ElvaTo.Trend.Interfaces
{
    public interface IHistoricalTrendProvider
    {
        event EventHandler<List<TrendValue>> ValuesReceived;

        Task<bool> AddSubscription(TrendVariableSubscription subscription);

        Task RemoveSubscriptions();

        /// <summary>
        /// This method returns void, so results come back only through ValuesReceived.
        /// </summary>
        void RequestTrendHistory(DateTime begin, DateTime end, CancellationToken? token = null);

        bool IsRunning { get; }

        void StartPolling();

        void StopPolling();
    }
}
