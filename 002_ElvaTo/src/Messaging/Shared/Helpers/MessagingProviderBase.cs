/*
 * Sits between a local message store and per-server remote data providers. It re-raises the
 * store's events to its own subscribers and moves message data in both directions. The constructor
 * subscribes to three storage events and Dispose removes those handlers. Received messages are
 * filtered by zone before being forwarded. Downloads and sends follow one sequence: pin the
 * message in storage memory, mark its state, persist it, call the provider for the message's
 * server, then persist the outcome and unpin it. Local queries read straight from storage, while
 * RequestMessages and UpdateChats pull from a provider and write into storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Messaging.Shared.Parameters;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using ElvaTo.Core;

namespace Messaging.Shared.Helpers
{
    public class MessagingProviderBase : IMessagingProvider, IDisposable
    {
        /// <summary>
        /// Maps a server id to the data provider for that server; it may be null, in which case
        /// GetDataProvider yields null.
        /// </summary>
        protected readonly Func<string, IMessagingDataProvider> DataProviderFactory;
        protected readonly IMessagingStorage Storage;

        /// <summary>
        /// When false, EnqueueDownload and EnqueueSend stop after marking and saving the message
        /// and do not contact a data provider.
        /// </summary>
        public bool SupportDirectLoading { get; private set; } = true;
        /// <summary>
        /// Zone names used to filter local chats, both in forwarded MessageReceived events and in
        /// GetAllChats; a null list disables the filter, as DisplayAllZones does.
        /// </summary>
        public List<string> Zones { get; set; } = new List<string>();
        public bool DisplayAllZones { get; set; }
        public event EventHandler<NewMessagesEventArgs> MessageReceived;
        public event EventHandler<DeletedMessagesEventArgs> MessageDeleted;
        public event EventHandler ChatsUpdated;

        /// <summary>
        /// Backed by the storage, so every provider sharing one storage object sees the same flag;
        /// EnqueueSend sets it before saving an outgoing message.
        /// </summary>
        public bool SendExpected
        {
            get { return Storage.SendExpected; }
            set { Storage.SendExpected = value; }
        }

        /// <summary>
        /// Also kept in the storage; set to true at the end of Send and after EnqueueSend finishes
        /// its upload attempt.
        /// </summary>
        public bool RefreshExpected
        {
            get { return Storage.RefreshExpected; }
            set { Storage.RefreshExpected = value; }
        }

        public bool InitMessageDataAutomatically { get; protected set; }

        /// <summary>
        /// Returns null when no factory was given; RequestMessages, UpdateChats and the
        /// subscription methods treat a null provider as nothing to do.
        /// </summary>
        protected virtual IMessagingDataProvider GetDataProvider(string serverId)
        {
            return DataProviderFactory?.Invoke(serverId);
        }

        protected MessagingProviderBase(
            IMessagingStorage storage,
            Func<string, IMessagingDataProvider> dataProviderFactory,
            bool supportDirectLoading = true)
        {
            SupportDirectLoading = supportDirectLoading;
            DataProviderFactory = dataProviderFactory;
            Storage = storage;
            // Storage must be non-null here because subscribing dereferences it; Dispose removes
            // these same three handlers.
            Storage.MessageReceived += Storage_MessageReceived;
            Storage.MessageDeleted += StorageMessageDeleted;
            Storage.ChatsUpdated += Storage_ChatsUpdated;
        }

        protected virtual void Storage_MessageReceived(object sender, NewMessagesEventArgs e)
        {
            try
            {
                Messager.LogTrace("[MESSAGING]",
                                  $"Storage {sender?.GetHashCode()} MessageReceived: {e.Messages.Count} messages; ServerID={e.ServerId}");
                // Forwarded unless a zone filter is active, the chat is local and it matches none
                // of the zones; with Zones = ["A"] and DisplayAllZones false, a local chat
                // matching only "B" is dropped while any non-local chat passes.
                if (DisplayAllZones || Zones == null || !e.Chat.IsLocal || Zones.Any(e.Chat.MatchZone))
                {
                    MessageReceived?.Invoke(this, e);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by subscribers are logged as warnings and not rethrown, so
                // they never reach the storage that raised the event.
                Messager.LogWarn("[MESSAGING]",
                                 $"Storage {sender?.GetHashCode()} MessageReceived error: {ex.Message}");
            }
        }

        protected virtual void StorageMessageDeleted(object sender, DeletedMessagesEventArgs e)
        {
            try
            {
                MessageDeleted?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Messager.LogWarn("[MESSAGING]", $"Storage {sender?.GetHashCode()} MessageDeleted error: {ex.Message}");
            }
        }

        protected virtual void Storage_ChatsUpdated(object sender, EventArgs e)
        {
            OnChatsUpdated();
        }

        /// <summary>
        /// Derived classes can call this to raise ChatsUpdated outside a storage event; subscriber
        /// errors are logged, not thrown.
        /// </summary>
        protected void OnChatsUpdated()
        {
            try
            {
                ChatsUpdated?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Messager.LogWarn("[MESSAGING]", $"Storage {Storage?.GetHashCode()} ChatsUpdated error: {ex.Message}");
            }
        }

        /// <summary>
        /// Only clears the request flag on a message that is queued but not yet transferring; a
        /// message already downloading, or never requested, is left unchanged.
        /// </summary>
        public async Task CancelDownloading(Message message)
        {
            if (message.IsDownloading.Value || !message.DownloadRequested)
            {
                return;
            }

            message.DownloadRequested = false;
            await Task.Yield();
        }

        /// <summary>
        /// Returns false when the data is in place after the call (already complete, or fetched
        /// now) and true otherwise: already queued or in progress, queued without direct loading,
        /// the provider returned null, or the transfer failed. The finished flag decides whether
        /// the finally block saves the message again and unpins it; on the still-pending paths it
        /// stays pinned in storage memory.
        /// </summary>
        public async Task<bool> EnqueueDownload(Message message, IProgress<double> progress, CancellationToken token)
        {
            if (message.IsDownloading.Value || message.DownloadRequested)
            {
                return true;
            }

            bool finished = false;
            try
            {
                IFileService fs = Kernel.Get<IFileService>(true);
                // A file whose size equals TotalBytes counts as complete; with TotalBytes 2048 and
                // a 2048-byte file, the method returns false without any transfer.
                if (message.MediaType == MediaTypes.File || fs.Exists(message.DataFile))
                {
                    long fileSize = fs.GetFileSize(message.DataFile);
                    if (message.TotalBytes == fileSize)
                    {
                        finished = true;
                        message.IsDownloaded = true;
                        return false;
                    }
                }

                // Pinning, flagging and saving happen before any transfer, so the request is
                // recorded in storage even when the direct transfer below is skipped.
                message.IsDownloaded = false;
                Storage.KeepMessageInMemory(message);
                message.DownloadRequested = true;
                await Storage.SaveMessages(message);

                if (!SupportDirectLoading)
                {
                    return true;
                }

                string tempFile = await GetDataProvider(message.ServerID).Download(message, progress, token);
                if (tempFile == null)
                {
                    // A null path leaves the message requested and pinned, and it is reported as
                    // still pending.
                    return true;
                }

                // Takes the provider's path as the data file and sets RemoveDataFile for it;
                // DownloadRequested is cleared because the request is satisfied.
                message.DataFile = tempFile;
                message.RemoveDataFile = true;
                message.Error = null;
                message.IsDownloaded = true;
                message.DownloadRequested = false;
                finished = true;
                return false;
            }
            catch (SvServiceDisabledException ex)
            {
                // A disabled service records the error but leaves IsDownloaded as it was, whereas
                // any other failure below also sets IsDownloaded to true.
                message.Error = string.Format(Resources.GetString("ExceptionCannotTransferFile"), ex.Message);
                finished = true;
                return true;
            }
            catch (Exception ex)
            {
                message.Error = string.Format(Resources.GetString("ExceptionCannotTransferFile"), ex.Message);
                message.IsDownloaded = true;
                finished = true;
                return true;
            }
            finally
            {
                if (finished)
                {
                    await Storage.SaveMessages(message);
                    Storage.RemoveMessageFromMemory(message);
                }
            }
        }

        /// <summary>
        /// Immediate counterpart of EnqueueDownload: it skips only a message already downloading,
        /// ignores the request flag and waits for the provider itself.
        /// </summary>
        public async Task Download(Message message, IProgress<double> progress, CancellationToken token)
        {
            // This check sits outside the try, so only this return bypasses the finally block.
            if (message.IsDownloading.Value)
            {
                return;
            }

            try
            {
                IFileService fs = Kernel.Get<IFileService>(true);
                if (message.MediaType == MediaTypes.File || fs.Exists(message.DataFile))
                {
                    long fileSize = fs.GetFileSize(message.DataFile);
                    if (message.TotalBytes == fileSize)
                    {
                        message.IsDownloaded = true;
                        // Returning here still runs the finally block, so progress reaches 1.0 and
                        // the message is saved even when nothing was transferred.
                        return;
                    }
                }

                Storage.KeepMessageInMemory(message);
                message.IsDownloading.Value = true;
                // While the transfer runs, Error holds a downloading label; it is cleared on
                // success.
                message.Error = Resources.GetString("LabelMessageDownloading");
                message.DataFile = await GetDataProvider(message.ServerID).Download(message, progress, token);
                message.RemoveDataFile = true;
                message.Error = null;
                message.IsDownloaded = true;
                return;
            }
            catch (SvServiceDisabledException ex)
            {
                message.Error = string.Format(Resources.GetString("ExceptionCannotTransferFile"), ex.Message);
                return;
            }
            catch (Exception ex)
            {
                message.Error = string.Format(Resources.GetString("ExceptionCannotTransferFile"), ex.Message);
                message.IsDownloaded = true;
                return;
            }
            finally
            {
                // Every path past the first check ends by reporting full progress, clearing
                // IsDownloading, saving and unpinning the message.
                progress?.Report(1.0);
                message.IsDownloading.Value = false;
                await Storage.SaveMessages(message);
                Storage.RemoveMessageFromMemory(message);
            }
        }

        /// <summary>
        /// Hook that EnqueueSend calls first; the base version does nothing, so overrides can set
        /// message fields before the message is saved.
        /// </summary>
        protected virtual void PopulateMessageContext(Message message)
        {
        }

        /// <summary>
        /// Errors are logged and stored on the message rather than thrown. The early return without
        /// direct loading skips the trailing save and unpin, leaving the message pinned and still
        /// marked outgoing.
        /// </summary>
        public virtual async Task EnqueueSend(Message message, string attachment, IProgress<double> progress, CancellationToken token)
        {
            try
            {
                PopulateMessageContext(message);
                message.IsOutgoing = true;
                Storage.KeepMessageInMemory(message);
                SendExpected = true;
                await Storage.SaveMessages(message);

                if (!SupportDirectLoading)
                {
                    return;
                }

                await GetDataProvider(message.ServerID).Upload(message, attachment, progress, token);
                // IsOutgoing is cleared only after the upload succeeds.
                message.IsOutgoing = false;
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", ex, "EnqueueSend error: " + ex.StackTrace);
                message.IsSent = false;
                message.Error = string.Format(Resources.GetString("ExceptionCannotTransferFile"), ex.Message);
            }

            // Reached after success or a caught error: the final state is saved, the message
            // unpinned and a refresh requested.
            await Storage.SaveMessages(message);
            Storage.RemoveMessageFromMemory(message);
            RefreshExpected = true;
        }

        /// <summary>
        /// Uploads the message's own DataFile at once, with no save beforehand; the finally block
        /// saves the result and requests a refresh whatever happened.
        /// </summary>
        public async Task Send(Message message, IProgress<double> progress, CancellationToken token)
        {
            try
            {
                Storage.KeepMessageInMemory(message);
                message.IsOutgoing = true;
                await GetDataProvider(message.ServerID).Upload(message, message.DataFile, progress, token);
                message.IsOutgoing = false;
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", ex, "Send error: " + ex.StackTrace);
                message.IsSent = false;
                message.Error = string.Format(Resources.GetString("ExceptionCannotTransferFile"), ex.Message);
            }
            finally
            {
                if (progress != null)
                {
                    Net.Shared.Helpers.Misc.PostReport(progress, 1.0);
                }

                await Storage.SaveMessages(message);
                Storage.RemoveMessageFromMemory(message);
                RefreshExpected = true;
            }
        }

        public Task<IList<Message>> GetLocalMessages(string serverId, string chatId, MessageFilter filter)
        {
            return Storage.GetMessages(serverId, chatId, filter);
        }

        public Task<IList<Chat>> GetLocalChats(string serverId, CancellationToken token)
        {
            return Storage.GetChats(serverId, token);
        }

        /// <summary>
        /// Unlike GetAllChats, this ignores Zones and DisplayAllZones and keeps only non-deleted
        /// local chats that match the given zone.
        /// </summary>
        public async Task<IList<Chat>> GetZoneChats(string serverId, string zoneId, CancellationToken token)
        {
            IList<Chat> chats = await GetLocalChats(serverId, token);
            return chats.Where(x => !x.Deleted && x.IsLocal && x.MatchZone(zoneId)).ToList();
        }

        public async Task<IList<Chat>> GetAllChats(string serverId, CancellationToken token)
        {
            // A null chat list from storage triggers one UpdateChats from the provider before
            // storage is read again.
            if (await Storage.GetChats(serverId, token) == null)
            {
                await UpdateChats(serverId, token);
            }

            IList<Chat> chats = await Storage.GetChats(serverId, token);
            // Newest last message first; a chat without one has a null key, which sorts below any
            // value and so ends up last, with ties ordered by display name and a still-null list
            // becoming an empty one.
            return chats?.Where(
                              x => !x.Deleted
                                   && (DisplayAllZones || Zones == null || !x.IsLocal || Zones.Any(x.MatchZone)))
                        .OrderByDescending(x => x.LastMessage?.DateOffset)
                        .ThenBy(x => x.DisplayName)
                        .ToList()
                   ?? new List<Chat>();
        }

        public Task DeleteLocalMessage(Message message)
        {
            return Storage.DeleteMessage(message);
        }

        public Task ClearOldMessageData(int periodInHours, CancellationToken token)
        {
            return Storage.ClearOldMessageData(periodInHours, token);
        }

        public Task ClearOldMessages(CancellationToken token)
        {
            return Storage.ClearOldMessages(token);
        }

        public Task ClearChat(string serverId, string chatId, CancellationToken token)
        {
            return Storage.ClearChat(serverId, chatId, token);
        }

        /// <summary>
        /// Fetches messages for a server, stamps them with its id, applies any overwrite directive,
        /// stores them and optionally starts their downloads; the fetched list is returned even if
        /// storing fails.
        /// </summary>
        public async Task<IList<Message>> RequestMessages(string serverId, DownloadMessagesParameters e, CancellationToken token)
        {
            IMessagingDataProvider dataProvider = GetDataProvider(serverId);
            if (dataProvider == null)
            {
                return new List<Message>();
            }

            IList<Message> msgs = await dataProvider.DownloadMessages(null, e, token);
            if (msgs.Count == 0)
            {
                return msgs;
            }

            foreach (Message msg in msgs)
            {
                // Done before the directive lookup because OverwriteAlarmNotifications receives
                // the directive's ServerID.
                msg.ServerID = serverId;
            }

            // Only the newest message flagged ExtraOverwritePush counts; of flagged messages dated
            // 10:00 and 11:00, the 11:00 one's chat is used.
            Message overwriteDirective = msgs.OrderByDescending(x => x.Date).FirstOrDefault(x => x.ExtraOverwritePush);
            if (overwriteDirective != null)
            {
                Messager.LogInfo("[MESSAGING]", $"MessagingService: Overwrite alarm notifications");
                AppConfiguration.Config.OverwriteAlarmNotifications(overwriteDirective.ChatID, overwriteDirective.ServerID);
            }

            try
            {
                foreach (Message m in msgs)
                {
                    m.IsOutgoing = false;
                    // A single message dated after the current UTC time throws, and the catch
                    // below swallows it, so none of the batch is inserted or downloaded, yet all
                    // of it is returned.
                    if (m.Date > DateTime.UtcNow)
                    {
                        throw new Exception($"Message from future {m.Date}, offset = {m.DateOffset}");
                    }
                }

                await Storage.InsertMessages(msgs);
                if (InitMessageDataAutomatically)
                {
                    // Each message is passed as its own progress reporter, and all downloads run
                    // concurrently and are awaited together.
                    await Task.WhenAll(msgs.Select(m => EnqueueDownload(m, m, token))).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", ex);
            }

            return msgs;
        }

        public async Task UpdateChats(string serverId, CancellationToken token)
        {
            IMessagingDataProvider dataProvider = GetDataProvider(serverId);
            if (dataProvider == null)
            {
                return;
            }

            IList<Chat> chats = await dataProvider.DownloadChats(serverId, token);
            await Storage.SaveChats(serverId, chats, token);
        }

        public Task<string> Subscribe(SubscribeParameters e, CancellationToken token)
        {
            // With no provider for the server, these return an already completed task holding null
            // or false instead of throwing.
            return GetDataProvider(e.ServerId)?.Subscribe(e, token) ?? Task.FromResult<string>(null);
        }

        public Task Unsubscribe(string serverId, string subscriptionId, CancellationToken token)
        {
            return GetDataProvider(serverId)?.Unsubscribe(subscriptionId, token) ?? Task.FromResult(false);
        }

        public Task<bool> RefreshSubscription(string serverId, string subscriptionId, CancellationToken token)
        {
            return GetDataProvider(serverId)?.Poll(subscriptionId, token) ?? Task.FromResult(false);
        }

        /// <summary>
        /// Detaches the three handlers added by the constructor so the storage no longer calls into
        /// this provider.
        /// </summary>
        public virtual void Dispose()
        {
            if (Storage != null)
            {
                Storage.MessageReceived -= Storage_MessageReceived;
                Storage.MessageDeleted -= StorageMessageDeleted;
                Storage.ChatsUpdated -= Storage_ChatsUpdated;
            }
        }
    }
}
