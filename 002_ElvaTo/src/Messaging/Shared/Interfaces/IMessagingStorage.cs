/*
 * Contract for the local message store, keyed by server id and chat id. It reads messages with an
 * optional filter, saves, inserts and deletes them, prunes old data, keeps chosen messages in
 * memory, picks the next message to download or send per server, and stores chat lists; events
 * report received and deleted messages and chat updates.
 */
using Messaging.Shared.Helpers;
using Messaging.Shared.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Messaging.Shared.Interfaces
{
    public interface IMessagingStorage
    {
        bool SendExpected { get; set; }
        bool RefreshExpected { get; set; }

        Task<IList<Message>> GetMessages(string serverId, string chatId, MessageFilter filter = null);
        Task SaveMessages(params Message[] messages);
        Task SaveMessages(IEnumerable<Message> messages);
        Task InsertMessages(IEnumerable<Message> messages);
        Task DeleteMessages(string serverId, string chatId, IProgress<double> progress = null);
        Task DeleteMessage(Message message);
        /// <summary>
        /// This variant takes an age in hours, while ClearOldMessages below takes only a token.
        /// </summary>
        Task ClearOldMessageData(int periodInHours, CancellationToken token);
        Task ClearOldMessages(CancellationToken token);
        Task ClearChat(string serverId, string chatId, CancellationToken token);
        /// <summary>
        /// Nullable, so a server with no recorded update can answer null.
        /// </summary>
        Task<DateTime?> GetLastUpdate(string serverId);

        event EventHandler<NewMessagesEventArgs> MessageReceived;
        event EventHandler<DeletedMessagesEventArgs> MessageDeleted;
        Task<bool> MessageExists(Message message);
        void KeepMessageInMemory(params Message[] messages);
        void RemoveMessageFromMemory(Message message);
        Task<Message> GetMessageToDownload(string serverId);
        Task<Message> GetMessageToSend(string serverId);

        event EventHandler ChatsUpdated;
        Task<IList<Chat>> GetChats(string serverId, CancellationToken token);
        Task SaveChats(string serverId, IList<Chat> chats, CancellationToken token);
    }
}
