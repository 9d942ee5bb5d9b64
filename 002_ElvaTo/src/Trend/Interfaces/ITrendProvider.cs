/*
 * Declares a live trend source with the same event, polling switch and removal call as
 * IHistoricalTrendProvider. It subscribes with VariableSubscription instead and requests trends
 * without a time range.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaTo.WebServices.RealTimeData.Models;
using ElvaTo.WebServices.HistoricalData.Models.Trend;

namespace ElvaTo.Trend.Interfaces
{
    public interface ITrendProvider
    {
        event EventHandler<List<TrendValue>> ValuesReceived;

        Task<bool> AddSubscription(VariableSubscription subscription);

        Task RemoveSubscriptions();

        void RequestTrends();

        bool IsRunning { get; }

        void StartPolling();

        void StopPolling();
    }
}
