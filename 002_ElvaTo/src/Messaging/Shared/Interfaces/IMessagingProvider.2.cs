using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Helpers;
using Messaging.Shared.Models;
using Messaging.Shared.Parameters;

namespace Messaging.Shared.Interfaces
{
    /// <summary>
    /// Messaging facade over the data provider and local storage. It exposes queued transfers,
    /// local queries and change events.
    /// </summary>
    public interface IMessagingProvider
    {
        /// <summary>
        /// Flags mirroring the storage flags of the same names.
        /// </summary>
        bool SendExpected { get; set; }
        bool RefreshExpected { get; set; }
        /// <summary>
        /// Zones lists the zones shown; DisplayAllZones decides whether that list applies.
        /// </summary>
        bool DisplayAllZones { get; set; }
        List<string> Zones { get; set; }

        event EventHandler<NewMessagesEventArgs> MessageReceived;
        event EventHandler<DeletedMessagesEventArgs> MessageDeleted;
        event EventHandler ChatsUpdated;
        /// <summary>
        /// Enqueue variants put the transfer in a queue, while Download and Send act directly.
        /// </summary>
        Task<bool> EnqueueDownload(Message message, IProgress<double> progress, CancellationToken token);
        Task Download(Message message, IProgress<double> progress, CancellationToken token);
        Task EnqueueSend(Message message, string attachment, IProgress<double> progress, CancellationToken token);
        Task Send(Message message, IProgress<double> progress, CancellationToken token);
        Task<IList<Message>> RequestMessages(string serverId, DownloadMessagesParameters e, CancellationToken token);
        Task UpdateChats(string serverId, CancellationToken token);
        Task<IList<Message>> GetLocalMessages(string serverId, string chatId, MessageFilter filter);
        Task<IList<Chat>> GetLocalChats(string serverId, CancellationToken token);
        Task<IList<Chat>> GetZoneChats(string serverId, string zoneId, CancellationToken token);
        Task<IList<Chat>> GetAllChats(string serverId, CancellationToken token);
        Task DeleteLocalMessage(Message message);
        /// <summary>
        /// periodInHours sets the age limit for data to clear.
        /// </summary>
        Task ClearOldMessageData(int periodInHours, CancellationToken token);
        Task ClearOldMessages(CancellationToken token);
        Task ClearChat(string serverId, string chatId, CancellationToken token);
        Task CancelDownloading(Message message);
    }
}
