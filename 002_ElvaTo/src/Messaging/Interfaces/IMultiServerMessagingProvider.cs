using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Interfaces;
using ElvaTo.Models;

namespace ElvaTo.Messaging.Interfaces
{
    /// <summary>
    /// Messaging provider over every active account, used by the background services.
    /// </summary>
    public interface IMultiServerMessagingProvider : IMessagingProvider
    {
        IEnumerable<TaldaTec> Servers { get; }
        Task UpdateServersList();
        /// <summary>
        /// False ends the sync worker.
        /// </summary>
        bool SyncMessages(CancellationToken token = new CancellationToken());
    }
}
