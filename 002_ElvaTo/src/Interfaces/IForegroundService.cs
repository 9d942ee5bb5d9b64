using System;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// A background service shown to the user by a persistent notification.
    /// </summary>
    public interface IForegroundService : IBackgroundService
    {
        event Action<ForegroundNotificationParameters> NotificationChanged;
        ForegroundNotificationParameters BuildNotification();
    }
}
