namespace ElvaTo.Interfaces
{
    /// <summary>
    /// The device's network state.
    /// </summary>
    public interface INetworkHelper
    {
        bool IsWiFiEnabled { get; }
    }
}
