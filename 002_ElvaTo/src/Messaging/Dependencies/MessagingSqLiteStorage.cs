/*
 * Stores chat messages in an SQLite Message table and keeps each server's chat list only in
 * memory. Each operation opens its own SQLiteClient connection. The constructor creates the table
 * if it is missing, so queries can run once construction returns. A static map of in-progress
 * messages, keyed by UID, replaces rows read from the database, so callers get the same object
 * that is being sent or downloaded. A bounded list of recent UIDs decides which incoming messages
 * count as new for MessageReceived. SaveChats triggers ClearOldMessages, which deletes expired
 * messages and raises MessageDeleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Helpers;
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using SQLite;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Interfaces;
using ElvaTo.Resources;

namespace ElvaTo.Messaging.Dependencies
{
    public class MessagingSqLiteStorage : IMessagingStorage
    {
        /// <summary>
        /// Static like InProgressMessages, so every instance uses this one lock to guard that
        /// shared map.
        /// </summary>
        private static readonly object _progressLockObject = new object();
        /// <summary>
        /// Starts as null and is filled on the first FilterExistingMessages call with up to 1000
        /// UIDs of the newest stored messages. Afterwards it is capped at 1000 entries by
        /// SaveExistingMessage. No lock guards it.
        /// </summary>
        private List<string> _existingMessages;
        /// <summary>
        /// Holds the last chat list passed to SaveChats for each server id. Lookups map a null
        /// server id to the empty-string key.
        /// </summary>
        private readonly CaseIncensitiveConcurrentDictionary<IList<Chat>> _localChats = new CaseIncensitiveConcurrentDictionary<IList<Chat>>();
        /// <summary>
        /// Cache behind GetLastUpdate. A stored null still counts as a hit, so a server with no
        /// messages is not queried again until UpdateLastMessageTime sets a time.
        /// </summary>
        private readonly CaseIncensitiveConcurrentDictionary<DateTime?> _lastMessageTime = new CaseIncensitiveConcurrentDictionary<DateTime?>();

        private ISQLite sqLite;
        /// <summary>
        /// Volatile so a write on one thread is seen by reads on other threads without locking.
        /// </summary>
        private volatile bool _refreshExpected;
        private volatile bool _sendExpected;

        public event System.EventHandler<NewMessagesEventArgs> MessageReceived;
        public event System.EventHandler<DeletedMessagesEventArgs> MessageDeleted;
        public event System.EventHandler ChatsUpdated;
        /// <summary>
        /// Messages currently being sent or downloaded, keyed by UID. The GetMessageFromMemory
        /// overloads return these instances in place of fresh database rows.
        /// </summary>
        private static readonly Dictionary<string, Message> InProgressMessages = new Dictionary<string, Message>();

        public bool SendExpected
        {
            get { return _sendExpected; }
            set { _sendExpected = value; }
        }

        public bool RefreshExpected
        {
            get { return _refreshExpected; }
            set { _refreshExpected = value; }
        }

        private void OnMessageReceived(string serverId, string chatId, Chat chat, IEnumerable<Message> messages)
        {
            // Distinct drops repeated entries before the list reaches subscribers.
            MessageReceived?.Invoke(this, new NewMessagesEventArgs(serverId, chatId, chat, messages.Distinct().ToList()));
        }

        private void OnChatsUpdated()
        {
            ChatsUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Resolves the ISQLite dependency from Kernel and then runs the same setup as the other
        /// constructor.
        /// </summary>
        public MessagingSqLiteStorage():this(Kernel.Get<ISQLite>(true))
        {
        }

        public MessagingSqLiteStorage(ISQLite sqlite)
        {
            sqLite = sqlite;
            InitDatabase();
        }

        /// <summary>
        /// Runs synchronously, so the Message table exists before any async query runs.
        /// </summary>
        public void InitDatabase()
        {
            using (var db = SQLiteClient.CreateSynchronous(sqLite))
            {
                if (!db.CheckTableExistSync<Message>())
                {
                    db.ConnectionSync.CreateTable<Message>();
                }
            }
        }

        /// <summary>
        /// Answers from the cache when it can. Otherwise it reads the newest message of the server
        /// by Date and caches its LocalDateTime, or null when there is none.
        /// </summary>
        public async Task<DateTime?> GetLastUpdate(string serverId)
        {
            DateTime? lastMessage;
            if (_lastMessageTime.TryGetValue(serverId ?? string.Empty, out lastMessage)) {
                return lastMessage;
            }

            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                var msg = await db.ConnectionAsync.Table<Message>().Where(x => x.ServerID == serverId).OrderByDescending(q => q.Date).FirstOrDefaultAsync().ConfigureAwait(false);
                _lastMessageTime[serverId] = msg?.LocalDateTime;
                return msg?.LocalDateTime;
            }
        }

        /// <summary>
        /// Reads only from memory. It returns an empty list before the first SaveChats for the
        /// server, and never touches the database.
        /// </summary>
        public Task<IList<Chat>> GetChats(string serverId, CancellationToken token)
        {
            var chats = _localChats.GetValueOrDefault(serverId ?? string.Empty, null) ?? new List<Chat>();
            return Task.FromResult(chats);
        }

        private Chat GetChat(string serverId, string chatId)
        {
            var chats = _localChats.GetValueOrDefault(serverId ?? string.Empty, null);
            if (chats == null) {
                return null;
            }

            // Chat ids are compared ignoring case under the current culture.
            return chats.FirstOrDefault(x => string.Equals(x.ChatId, chatId, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Raises ChatsUpdated when an incoming chat is new or differs from its cached copy, or
        /// when cached chats are left with no incoming match. Example: cached [A, B] and incoming
        /// [A] unchanged; A is removed from the cached list, B remains, so the count is 1 and the
        /// event fires.
        /// </summary>
        public async Task SaveChats(string serverId, IList<Chat> chats, CancellationToken token)
        {
            // Yield makes the rest of the method run as a continuation, so the caller gets a
            // pending task right away.
            await Task.Yield();
            var localChats = _localChats.GetValueOrDefault(serverId ?? string.Empty, null);
            var updated = false;
            foreach (var chat in chats.OfTypeOrNull<Chat>()) {
                var local = localChats?.FirstOrDefault(q => string.Equals(q.ChatId, chat.ChatId, StringComparison.CurrentCultureIgnoreCase));
                // True means "changed". A missing cached copy, or a null ChatAccess on either
                // side, counts as a change. Otherwise access lists must match in count and in
                // every user id and access pair.
                var compareResult = 
                    local == null ||
                    local.Description != chat.Description || 
                    local.LastMessageText != chat.LastMessageText ||
                    local.UserAccessLevel != chat.UserAccessLevel ||
                    !string.Equals(local.ZoneId, chat.ZoneId, StringComparison.CurrentCultureIgnoreCase) ||
                    !string.Equals(local.ColorString, chat.ColorString, StringComparison.CurrentCultureIgnoreCase) ||
                    chat.ChatAccess == null ||
                    local.ChatAccess == null ||
                    chat.ChatAccess.Count != local.ChatAccess.Count ||
                    !chat.ChatAccess.All(q => local.ChatAccess.Any(e =>
                        string.Equals(e.UserId, q.UserId, StringComparison.CurrentCultureIgnoreCase)
                        && e.Access == q.Access));

                if (compareResult) {
                    updated = true;
                    // One difference is enough to fire the event, so the rest of the list is not
                    // compared.
                    break;
                }
                // Reached only when a matching local chat exists. Removing it leaves just the
                // cached chats that were not in the new list.
                localChats.Remove(local);
            }
            // A null list covers the first save for this server.
            if (localChats == null || localChats.Count > 0) {
                updated = true;
            }
            // The incoming list object itself becomes the cache, replacing the list that was just
            // trimmed.
            _localChats[serverId ?? string.Empty] = chats;
            // Expiry depends on each chat's StorageTimeOfMessages, so it is run again once the
            // chat settings are refreshed.
            await ClearOldMessages(token);
            if (updated) {
                OnChatsUpdated();
            }
        }

        /// <summary>
        /// Rows loaded from the database are swapped for in-progress instances that have the same
        /// UID.
        /// </summary>
        public async Task<IList<Message>> GetMessages(string serverId, string chatId, MessageFilter filter = null)
        {
            IList<Message> messages = await GetMessagesInternal(serverId, chatId, filter).ConfigureAwait(false);
            return GetMessageFromMemory(messages);
        }

        /// <summary>
        /// Always returns messages in ascending Date order. The caller's filter object is changed
        /// in place, because its dates are converted to UTC.
        /// </summary>
        private async Task<IList<Message>> GetMessagesInternal(string serverId, string chatId, MessageFilter filter = null)
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                var f = filter ?? new MessageFilter();
                f.BeginDate = f.BeginDate?.ToUniversalTime();
                f.EndDate = f.EndDate?.ToUniversalTime();

                // A null or empty Users list means no sender filter. Otherwise senders are
                // compared in lower case.
                var allusers = f.Users == null || f.Users.Count == 0;
                var selectedUsers = f.Users?.Select(q => q.ToLower()).ToList() ?? new List<string>();

                // No date filter: the newest MaxCount messages are taken. For example, MaxCount 50
                // over 200 messages gives the last 50, then re-sorted oldest first.
                if (!f.HasDateFilteringEnabled) {
                    return (await db.ConnectionAsync
                        .Table<Message>()
                        .Where(m => m.ChatID == chatId && m.ServerID == serverId)
                        .Where(m => allusers || selectedUsers.Contains(m.Sender.ToLower()))
                        .OrderByDescending(q => q.Date)
                        .Take(f.MaxCount)
                        .ToListAsync().ConfigureAwait(false)).OrderBy(q => q.Date).ToList();
                }
                // Only EndDate is set: the newest MaxCount messages at or before it.
                if (!f.BeginDate.HasValue) {
                    return (await db.ConnectionAsync
                        .Table<Message>()
                        .Where(m => m.ChatID == chatId && m.ServerID == serverId && m.Date <= f.EndDate.Value)
                        .Where(m => allusers || selectedUsers.Contains(m.Sender.ToLower()))
                        .OrderByDescending(q => q.Date)
                        .Take(f.MaxCount)
                        .ToListAsync().ConfigureAwait(false)).OrderBy(q => q.Date).ToList();
                }
                // Only BeginDate is set: the oldest MaxCount messages at or after it. They are
                // already ascending, so no re-sort is needed.
                if (!f.EndDate.HasValue) {
                    return await db.ConnectionAsync
                        .Table<Message>()
                        .Where(m => m.ChatID == chatId && m.ServerID == serverId && m.Date >= f.BeginDate.Value)
                        .Where(m => allusers || selectedUsers.Contains(m.Sender.ToLower()))
                        .OrderBy(q => q.Date)
                        .Take(f.MaxCount)
                        .ToListAsync().ConfigureAwait(false);
                }

                // Both bounds are set. The chosen direction decides which end of the range is
                // kept.
                var query = db.ConnectionAsync.Table<Message>()
                    .Where(m => m.ChatID == chatId && m.ServerID == serverId && m.Date >= f.BeginDate.Value && m.Date <= f.EndDate.Value)
                    .Where(m => allusers || selectedUsers.Contains(m.Sender.ToLower()));

                // Next takes the messages closest to BeginDate. Any other direction takes the
                // ones closest to EndDate and re-sorts them ascending.
                if (f.Direction == Directions.Next) {
                    return await query
                        .OrderBy(q => q.Date)
                        .Take(f.MaxCount)
                        .ToListAsync().ConfigureAwait(false);
                }

                return (await query
                    .OrderByDescending(q => q.Date)
                    .Take(f.MaxCount)
                    .ToListAsync().ConfigureAwait(false)).OrderBy(q => q.Date).ToList();
            }
        }

        /// <summary>
        /// Checks only the database by UID. In-memory messages that were never saved are not found.
        /// </summary>
        public async Task<bool> MessageExists(Message message)
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                var msg = await db.ConnectionAsync.Table<Message>().Where(m => m.UID == message.UID).FirstOrDefaultAsync().ConfigureAwait(false);
                return msg != null;
            }
        }

        /// <summary>
        /// Deletes rows one at a time so progress can be reported as a fraction. For example, 4
        /// messages report 0, 0.25, 0.5, 0.75, 1 and then 1 again. MessageDeleted is not raised
        /// here.
        /// </summary>
        public async Task DeleteMessages(string serverId, string chatId, IProgress<double> progress = null)
        {
            using (var db = await SQLiteClient.CreateAsync(sqLite)) {
                var messages = await db.ConnectionAsync.Table<Message>().Where(m => m.ChatID == chatId && m.ServerID == serverId).ToListAsync().ConfigureAwait(false);
                progress?.Report(0);
                double index = 0;
                foreach (var message in messages) {
                    RemoveMessageFromMemory(message);
                    await db.DeleteAsync(message).ConfigureAwait(false);
                    progress?.Report(++index / messages.Count);
                    // Destroy runs after the row is deleted.
                    message.Destroy();
                }
                progress?.Report(1);
                Messager.LogTrace("[MessagingStorage]", $"{messages.Count} messages removed from storage");
            }
        }

        /// <summary>
        /// Removes the memory entry first, so GetMessageToSend cannot hand out the message while it
        /// is being deleted. The object is destroyed last.
        /// </summary>
        public async Task DeleteMessage(Message message)
        {
            RemoveMessageFromMemory(message);
            using (var db = await SQLiteClient.CreateAsync(sqLite)) {
                await db.DeleteAsync(message).ConfigureAwait(false);
            }
            message.Destroy();
        }

        /// <summary>
        /// A value of 0 turns this off. Example: 24 clears data files created more than 24 hours
        /// before the current UTC time.
        /// </summary>
        public async Task ClearOldMessageData(int periodInHours, CancellationToken token)
        {
            if (periodInHours == 0) {
                return;
            }
            using (var db = await SQLiteClient.CreateAsync(sqLite)) {
                var oldDate = DateTime.UtcNow.AddHours(-periodInHours);
                // SQL selects non-text, non-hidden messages whose data file is flagged for
                // removal. The creation-time test then runs in memory on the loaded list.
                var allData = (await db.ConnectionAsync
                    .Table<Message>()
                    .Where(q => q.Type != "text" && q.Type != "hidden" && q.DataFile != null && q.RemoveDataFile)
                    .ToListAsync().ConfigureAwait(false))
                    .Where(q => q.DataFileCreationTime != null && q.DataFileCreationTime < oldDate).ToList();

                foreach (var msg in allData) {
                    msg.CleanData();
                    RemoveMessageFromMemory(msg);
                }

                // The cleared state is written back in a second pass, after all messages are
                // cleaned and removed from memory.
                foreach (var msg in allData) {
                    await db.ConnectionAsync.InsertOrReplaceAsync(msg).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Collects sent messages older than each chat's StorageTimeOfMessages, counted in minutes;
        /// for example, 60 expires messages dated over an hour ago. If cancellation stops the
        /// deletes partway, the method returns without raising MessageDeleted.
        /// </summary>
        public async Task ClearOldMessages(CancellationToken token)
        {
            List<Message> expiredMessages = new List<Message>();

            using (var db = await SQLiteClient.CreateAsync(sqLite)) {
                // ToList takes a snapshot so SaveChats can replace entries while this loop awaits.
                foreach (var chat in _localChats.Values.SelectMany(q => q).ToList()) {
                    if (chat.StorageTimeOfMessages.HasValue) {
                        var expirationTime = DateTime.UtcNow - TimeSpan.FromMinutes(chat.StorageTimeOfMessages.Value);
                        var list = await db.ConnectionAsync.Table<Message>().Where(msg => msg.ServerID == chat.ServerId && msg.ChatID == chat.ChatId && msg.Date < expirationTime && msg.IsSent).ToListAsync().ConfigureAwait(false);
                        expiredMessages.AddRange(list);
                    }
                }
            }

            if (expiredMessages.Count > 0) {
                foreach (var msg in expiredMessages) {
                    if (token.IsCancellationRequested) {
                        return;
                    }
                    await DeleteMessage(msg);
                }
                MessageDeleted?.Invoke(this, new DeletedMessagesEventArgs(expiredMessages));
            }
        }

        /// <summary>
        /// Works as a sliding window: the 1001st UID pushes out the oldest one added.
        /// </summary>
        private void SaveExistingMessage(Message message)
        {
            _existingMessages.Add(message.UID);
            if (_existingMessages.Count > 1000) {
                _existingMessages.RemoveAt(0);
            }
        }

        /// <summary>
        /// Anything outside the 1000-UID window counts as new again, even if its row already
        /// exists.
        /// </summary>
        private async Task<IList<Message>> FilterExistingMessages(IEnumerable<Message> input)
        {
            if (_existingMessages == null) {
                using (var db = await SQLiteClient.CreateAsync(sqLite))
                {
                    var all = await db.ConnectionAsync.Table<Message>().OrderByDescending(x => x.Date).Take(1000).ToListAsync().ConfigureAwait(false);
                    _existingMessages = all.Select(q => q.UID).ToList();
                }
            }
            // Contains scans the list, so each incoming message costs up to 1000 comparisons.
            return input.Where(m => !_existingMessages.Contains(m.UID)).ToList();
        }

        public Task SaveMessages(params Message[] messages)
        {
            return SaveMessages(messages.AsEnumerable());
        }

        /// <summary>
        /// Raises MessageReceived only for unseen messages, yet writes every message in the group,
        /// replacing existing rows. A message dated in the future throws after earlier messages in
        /// the group were already written and the event raised.
        /// </summary>
        public async Task SaveMessages(IEnumerable<Message> messages)
        {
            var groups = messages.GroupBy(m => new { ServerID = m.ServerID, ChatID = m.ChatID}).Select(g => new { ServerID = g.Key.ServerID, ChatID = g.Key.ChatID, Messages = g.ToList() });
            foreach (var part in groups) {
                IList<Message> newMessages = await FilterExistingMessages(part.Messages);
                int count = 0;
                using (var db = await SQLiteClient.CreateAsync(sqLite))
                {
                    if (newMessages.Count > 0) {
                        OnMessageReceived(part.ServerID, part.ChatID, GetChat(part.ServerID, part.ChatID), newMessages);
                    }
                    foreach (var msg in part.Messages) {
                        if (msg.Date > DateTime.UtcNow) {
                            throw new Exception($"Message from future {msg.Date}, offset = {msg.DateOffset}");
                        }
                        // Adds up the affected-row counts for the trace log.
                        count += await db.ConnectionAsync.InsertOrReplaceAsync(msg).ConfigureAwait(false);
                        SaveExistingMessage(msg);
                    }
                }
                Messager.LogTrace("[MessagingStorage]", $"{count} messages added in storage");
            }
        }

        /// <summary>
        /// Only moves the cached time forward, never back.
        /// </summary>
        private async Task UpdateLastMessageTime(string serverId, DateTime newTime)
        {
            var lastMessage = await GetLastUpdate(serverId);
            if (lastMessage == null || lastMessage.Value < newTime) {
                _lastMessageTime[serverId] = newTime;
            }
        }

        /// <summary>
        /// Unlike SaveMessages, writes only unseen messages. The last update time is still advanced
        /// using the newest LocalDateTime in the whole group, including known messages.
        /// </summary>
        public async Task InsertMessages(IEnumerable<Message> messages)
        {
            var groups = messages.GroupBy(m => new { ServerID = m.ServerID, ChatID = m.ChatID })
                .Select(g => new { ServerID = g.Key.ServerID, ChatID = g.Key.ChatID, Messages = g.ToList() });
            foreach (var part in groups) {
                IList<Message> newMessages = await FilterExistingMessages(part.Messages);
                await UpdateLastMessageTime(part.ServerID, part.Messages.Max(x => x.LocalDateTime));
                if (newMessages.Count > 0) {
                    int count = 0;
                    using (var db = await SQLiteClient.CreateAsync(sqLite))
                    {
                        OnMessageReceived(part.ServerID, part.ChatID, GetChat(part.ServerID, part.ChatID), newMessages);
                        foreach (var msg in newMessages) {
                            if (msg.Date > DateTime.UtcNow) {
                                throw new Exception($"Message from future {msg.Date}, offset = {msg.DateOffset}");
                            }
                            count += await db.ConnectionAsync.InsertOrReplaceAsync(msg).ConfigureAwait(false);
                            SaveExistingMessage(msg);
                        }
                    }
                    Messager.LogTrace("[MessagingStorage]", $"{count} messages added in storage");
                }
            }
        }

        public async Task<Message> GetMessageToDownload(string serverId)
        {
            string downloading = AppResources.LabelMessageDownloading;

            using (var db = await SQLiteClient.CreateAsync(sqLite)) {
                // A pending download is recognised by its Error field holding the localized
                // downloading label, together with IsDownloaded still false.
                var msg = await db.ConnectionAsync.Table<Message>().Where(m => m.Type != "text" && m.Type != "hidden" && m.ServerID == serverId && !m.IsDownloaded && m.Error == downloading).FirstOrDefaultAsync().ConfigureAwait(false);
                return msg == null ? null : GetMessageFromMemory(msg);
            }
        }

        public async Task<Message> GetMessageToSend(string serverId)
        {
            string sending = AppResources.LabelMessageSending;

            // Memory is checked first under the lock. The database query comes after the lock
            // because await cannot be used inside a lock.
            lock (_progressLockObject) {
                var local = InProgressMessages.Values.Where(m => m.ServerID == serverId && !m.IsSent && m.Error == sending).FirstOrDefault();
                if (local != null) {
                    return local;
                }
            }
            using (var db = await SQLiteClient.CreateAsync(sqLite)) {
                var msg = await db.ConnectionAsync.Table<Message>().Where(m => m.ServerID == serverId && !m.IsSent && m.Error == sending).FirstOrDefaultAsync().ConfigureAwait(false);
                return msg == null ? null : GetMessageFromMemory(msg);
            }
        }

        /// <summary>
        /// Keeps the input order, and substitutes each item by UID.
        /// </summary>
        public List<Message> GetMessageFromMemory(IEnumerable<Message> msgs)
        {
            List<Message> result = new List<Message>();
            lock (_progressLockObject) {
                foreach (var item in msgs) {
                    Message local;
                    result.Add(InProgressMessages.TryGetValue(item.UID, out local) ? local : item);
                }
            }
            return result;
        }

        public Message GetMessageFromMemory(Message msg)
        {
            lock (_progressLockObject) {
                Message local;
                return InProgressMessages.TryGetValue(msg.UID, out local) ? local : msg;
            }
        }

        /// <summary>
        /// A later call with the same UID replaces the stored instance.
        /// </summary>
        public void KeepMessageInMemory(params Message[] messages)
        {
            lock (_progressLockObject) {
                foreach (var msg in messages) {
                    InProgressMessages[msg.UID] = msg;
                }
            }
        }

        public void RemoveMessageFromMemory(Message message)
        {
            lock (_progressLockObject) {
                InProgressMessages.Remove(message.UID);
            }
        }

        /// <summary>
        /// Reads all rows of the chat first, then deletes them through DeleteMessage, so memory
        /// entries are cleared and objects destroyed. Cancellation returns without raising
        /// MessageDeleted.
        /// </summary>
        public async Task ClearChat(string serverId, string chatId, CancellationToken token)
        {
            List<Message> messagesToClear;
            using (var db = await SQLiteClient.CreateAsync(sqLite))
            {
                messagesToClear = await db.ConnectionAsync.Table<Message>().Where(msg => msg.ServerID == serverId && msg.ChatID == chatId).ToListAsync().ConfigureAwait(false);
            }
            foreach (var msg in messagesToClear) {
                if (token.IsCancellationRequested) {
                    return;
                }
                await DeleteMessage(msg);
            }

            MessageDeleted?.Invoke(this, new DeletedMessagesEventArgs(messagesToClear));
        }
    }
}
