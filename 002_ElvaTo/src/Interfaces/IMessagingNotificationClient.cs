namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Shows and clears message notifications.
    /// </summary>
    public interface IMessagingNotificationClient
    {
        /// <summary>
        /// data holds the message list, the chat id and the server id.
        /// </summary>
        void Send(string title, params object[] data);
        void ClearNotifications(string serverId, string chatId);
        /// <summary>
        /// No notification is shown for the chat on screen.
        /// </summary>
        void DisableForChat(string chatId);
        void EnableForChat(string chatId);
    }
}
