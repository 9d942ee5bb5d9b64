namespace ElvaTo.Interfaces
{
    /// <summary>
    /// The state of the device's tag adapters (BLE, NFC, Wi-Fi, QR, GPS).
    /// </summary>
    public interface IAdapterManager
    {
        System.Collections.Generic.IEnumerable<ElvaTo.Models.Adapter> GetAvailableAdapters();

        void RefreshAdapterState();
    }
}
