using System;
using System.Threading.Tasks;
using ElvaTo.WatchList.EventArgs;
using ElvaTo.Models;
using ElvaTo.WebServices.RealTimeData.Models;

namespace ElvaTo.WatchList.Interfaces
{
    /// <summary>
    /// Interface of watch list provider
    /// </summary>
    public interface IWatchListProvider : IDisposable
    {
        /// <summary>
        /// Event will be called immediately after one or more values are received
        /// </summary>
        event EventHandler<RealTimeValuesUpdatedArgs> ValueReceived;

        /// <summary>
        /// Initializes the subscription and polling mechanism
        /// </summary>
        Task<bool> AddSubscription(VariableSubscription requests);

        /// <summary>
        /// Removes a subscription and terminates the polling
        /// </summary>
        Task RemoveSubscriptions(TaldaTec account);

        /// <summary>
        /// Removes all subscriptions and terminates the polling
        /// </summary>
        Task RemoveSubscriptions();

        /// <summary>
        /// Starts polling; errors go to the onError callback rather than being thrown to the
        /// caller.
        /// </summary>
        void StartPolling(Action<Exception> onError);
    }
}
