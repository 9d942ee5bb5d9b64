/*
 * Gives a server's service endpoints, each as a ValueProperty of ServiceEndpoint. Update takes a
 * new registry endpoint address. EnsureLoaded is awaited with a cancellation token and an optional
 * frame number, which defaults to 0.
 */
using System.Threading;
using System.Threading.Tasks;
using Net.Shared.Property;

namespace ElvaTo.Core.RegistryService
{
    /// <summary>
    /// The endpoints of a server's services, read from its registry.
    /// </summary>
    public interface IRegistryService
    {
        ValueProperty<ServiceEndpoint> GeoLocationEndPoint { get; }
        ValueProperty<ServiceEndpoint> TrackingEndPoint { get; }
        ValueProperty<ServiceEndpoint> MessagingEndPoint { get; }
        ValueProperty<ServiceEndpoint> GraphicalDataEndPoint { get; }
        ValueProperty<ServiceEndpoint> HistoricalDataEndPoint { get; }
        ValueProperty<ServiceEndpoint> AuthenticationEndPoint { get; }
        ValueProperty<ServiceEndpoint> RealtimeAlarmEndPoint { get; }
        ValueProperty<ServiceEndpoint> RealtimeDataEndPoint { get; }

        IRegistryService Update(string registryServiceEndPoint);

        Task EnsureLoaded(CancellationToken token, int frame = 0);
    }
}
