/*
 * Async contract for server log subscriptions: after StartPolling, entries and failures come back
 * through the two events rather than as return values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaTo.Logging.Dependencies;
using ElvaTo.Logging.Models;
using ElvaTo.WebServices.HistoricalData.Models.Log;

namespace ElvaTo.Logging.Interfaces
{
    /// <summary>
    /// Log subscriptions polled from the server; entries arrive through ValuesReceived.
    /// </summary>
    public interface ILoggingProvider : IDisposable
    {
        event EventHandler<List<LogValue>> ValuesReceived;
        event EventHandler<LogProvidererError> LogError;
        /// <summary>
        /// Reports through its bool whether the subscription was added.
        /// </summary>
        Task<bool> AddSubscription(LogProviderSubscription subscription);
        Task ChangeSubscription(LogProviderSubscription subscription);
        Task RemoveSubscriptions();
        void StartPolling();
    }
}
