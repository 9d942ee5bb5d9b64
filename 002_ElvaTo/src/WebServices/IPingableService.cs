/*
 * Exposes a FeatureStatus property and a Ping that returns a FeatureStatus asynchronously.
 */
using ElvaTo.Models;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaTo.WebServices
{
    public interface IPingableService
    {
        FeatureStatus Status { get; }
        Task<FeatureStatus> Ping(CancellationToken token);
    }
}
