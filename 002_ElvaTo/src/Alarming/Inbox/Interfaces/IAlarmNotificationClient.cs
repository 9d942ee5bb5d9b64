namespace ElvaTo.Alarming.Inbox.Interfaces
{
    /// <summary>
    /// Shows and clears alarm notifications.
    /// </summary>
    public interface IAlarmNotificationClient
    {
        /// <summary>
        /// data[0] is the list of alarms to show.
        /// </summary>
        void Send(string title, params object[] data);

        /// <summary>
        /// No server id clears the notifications of every server.
        /// </summary>
        void ClearNotifications(string serverId = null);
    }
}
