/*
 * Server-side messaging contract in which every call takes a cancellation token. It checks
 * support, moves message attachments with progress, downloads messages, chats and users per
 * server, creates, modifies, quits and clears chats, and handles a subscription: Subscribe returns
 * an id string, and Unsubscribe and Poll take that id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Models;
using Messaging.Shared.Parameters;

namespace Messaging.Shared.Interfaces
{
    public interface IMessagingDataProvider
    {
        Task<bool> IsSupported(CancellationToken token);
        Task<string> Download(Message message, IProgress<double> progress, CancellationToken token);
        Task Upload(Message message, string attachment, IProgress<double> progress, CancellationToken token);
        Task<IList<Message>> DownloadMessages(string serverId, DownloadMessagesParameters e, CancellationToken token);
        Task<IList<Chat>> DownloadChats(string serverId, CancellationToken token);
        Task<IList<User>> DownloadUsers(string serverId, string chatId, CancellationToken token);
        Task<Chat> CreateChat(Chat chat, CancellationToken token);
        Task<Chat> ModifyChat(Chat chat, CancellationToken token);
        Task QuitChat(Chat chat, CancellationToken token);
        Task ClearChat(Chat chat, CancellationToken token);
        Task<string> Subscribe(SubscribeParameters parameters, CancellationToken token);
        Task Unsubscribe(string subscriptionId, CancellationToken token);
        Task<bool> Poll(string subscriptionId, CancellationToken token);
    }
}
