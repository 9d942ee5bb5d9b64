/*
 * Blocking counterparts of the messaging data calls, without tokens or progress: downloads of
 * message data, messages, chats and users, sending with raw attachment bytes, and chat save and
 * quit.
 */
using Messaging.Shared.Models;
using Messaging.Shared.Parameters;
using System.Collections.Generic;

namespace Messaging.Shared.Interfaces
{
    public interface ISyncMessagingDataProvider
    {
        string DownloadMessageDataSync(Message message);
        IList<Message> DownloadMessagesSync(DownloadMessagesParameters e);
        void SendSync(Message message, byte[] attachment);
        IList<Chat> DownloadChatsSync();
        IList<User> DownloadUsersSync(string chatId);
        void SaveChatSync(Chat chat);
        void QuitChatSync(Chat chat);
    }
}
