namespace ElvaTo.Helpers
{
    /// <summary>
    /// The Wi-Fi network the device is on.
    /// </summary>
    public interface IWiFiInfo
    {
        string GetWiFiId();
    }
}
