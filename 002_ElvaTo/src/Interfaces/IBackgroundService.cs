using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// A service that runs in the background until its token is cancelled.
    /// </summary>
    public interface IBackgroundService : IDisposable
    {
        Task Run(CancellationToken token);
    }
}
