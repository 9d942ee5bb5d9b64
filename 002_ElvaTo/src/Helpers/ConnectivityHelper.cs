using Plugin.Connectivity;

namespace ElvaTo.Helpers
{
    /// <summary>
    /// The device's connection state.
    /// </summary>
    public static class ConnectivityHelper
    {
        public static bool IsConnected => CrossConnectivity.Current.IsConnected;
    }
}
