namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Registers the device for push notifications.
    /// </summary>
    public interface IPushNotificationManager
    {
        void Subscribe();
        void Unsubscribe();
    }
}
