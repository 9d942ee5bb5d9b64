/*
 * Contract for a messaging provider covering zone filtering settings, download and upload of
 * message data, and queries and cleanup of locally stored chats and messages. It also covers
 * fetching messages and chats from a server and managing subscriptions, all keyed by server id.
 * MessagingProviderBase implements it over a storage object and per-server data providers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Models;
using Messaging.Shared.Parameters;

namespace Messaging.Shared.Interfaces
{
    public partial interface IMessagingProvider
    {
        List<string> Zones { get; set; }
        bool DisplayAllZones { get; set; }
        bool SupportDirectLoading { get; }
        bool InitMessageDataAutomatically { get; }

        bool SendExpected { get; set; }
        bool RefreshExpected { get; set; }

        #region Download

        /// <summary>
        /// In MessagingProviderBase, false means the data is available when the task completes, and
        /// true means it is still pending or the attempt failed.
        /// </summary>
        Task<bool> EnqueueDownload(Message message, IProgress<double> progress, CancellationToken token);
        Task Download(Message message, IProgress<double> progress, CancellationToken token);
        Task CancelDownloading(Message message);

        #endregion

        #region Upload

        /// <summary>
        /// attachment is the file to upload, whereas Send uploads the message's own DataFile.
        /// </summary>
        Task EnqueueSend(Message message, string attachment, IProgress<double> progress, CancellationToken token);
        Task Send(Message message, IProgress<double> progress, CancellationToken token);

        #endregion

        #region Local Chats

        Task<IList<Message>> GetLocalMessages(string serverId, string chatId, MessageFilter filter);

        Task<IList<Chat>> GetLocalChats(string serverId, CancellationToken token);

        Task<IList<Chat>> GetZoneChats(string serverId, string zoneId, CancellationToken token);

        Task<IList<Chat>> GetAllChats(string serverId, CancellationToken token);

        Task DeleteLocalMessage(Message message);

        /// <summary>
        /// MessagingProviderBase passes periodInHours unchanged to its storage.
        /// </summary>
        Task ClearOldMessageData(int periodInHours, CancellationToken token);

        Task ClearOldMessages(CancellationToken token);

        Task ClearChat(string serverId, string chatId, CancellationToken token);

        #endregion

        #region Messages

        Task<IList<Message>> RequestMessages(string serverId, DownloadMessagesParameters e, CancellationToken token);

        Task UpdateChats(string serverId, CancellationToken token);

        #endregion

        #region Subscriptions

        Task<string> Subscribe(SubscribeParameters e, CancellationToken token);

        Task Unsubscribe(string serverId, string subscriptionId, CancellationToken token);

        /// <summary>
        /// MessagingProviderBase returns false when no data provider exists for the server.
        /// </summary>
        Task<bool> RefreshSubscription(string serverId, string subscriptionId, CancellationToken token);

        #endregion
    }
}
