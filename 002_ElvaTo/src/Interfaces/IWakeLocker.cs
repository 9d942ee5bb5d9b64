namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Keeps the device and Wi-Fi awake while the app works in the background.
    /// </summary>
    public interface IWakeLocker
    {
        void AquireWifiLock();
        void AquireWakeLock();
        void ReleaseWifiLock();
        void ReleaseWakeLock();
    }
}
