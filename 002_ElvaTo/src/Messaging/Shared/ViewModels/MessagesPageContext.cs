/*
 * View model for one chat's messages page. It keeps a back list of messages read from the
 * provider's local store through a view filter. From that list it builds the displayed collection,
 * adding load-more buttons or end-of-filter markers. Cached flags and commands derived from this
 * state decide whether the user can type, record, attach or send. Provider events for received and
 * deleted messages trigger refreshes, and the paging methods move the view filter's date window
 * while asking the server for more in the background when the local store runs short. Dispose
 * detaches the handlers registered on the provider and audio service.
 */
using Messaging.Shared.Helpers;
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Messaging.Shared.Parameters;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using Net.Shared.Property;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;

namespace Messaging.Shared.ViewModels
{
    public class MessagesPageContext : NotifyProperty, IDisposable
    {
        /// <summary>
        /// Feature switches set from outside. Each is ANDed into its matching flag below:
        /// CanRecordMessage into CanRecord, CanAttach into CanAttachFiles, and CanSendText into
        /// CanWriteText and IsAnswerAllowed. CanSend stays possible while any one of the three is
        /// true.
        /// </summary>
        public ValueProperty<bool> CanRecordMessage { get; private set; } = new ValueProperty<bool>(true);
        public ValueProperty<bool> CanAttach { get; private set; } = new ValueProperty<bool>(true);
        public ValueProperty<bool> CanSendText { get; private set; } = new ValueProperty<bool>(true);
        public ValueProperty<bool> CanFilter { get; private set; } = new ValueProperty<bool>(true);

        /// <summary>
        /// Enforced by the validation method the constructor attaches to Text.
        /// </summary>
        public const int MaxTextLength = 500;

        private readonly IMessagingProvider _provider;

        private readonly string _chatId;
        private readonly string _userName;
        private readonly string _deviceId;
        /// <summary>
        /// Messages from the last RefreshDisplayMessages, hidden ones included, in display order;
        /// reversed when InvertedMessage is set. It is replaced wholesale on each refresh, and the
        /// paging methods take their date bounds from it.
        /// </summary>
        private List<Message> _backMessages;
        /// <summary>
        /// Set by HasNextMessages and HasPreviousMessages when the first message past the window
        /// lies outside UserFilter's date range. RefreshDisplayMessages then shows a "no more"
        /// marker instead of a load button.
        /// </summary>
        private bool _hasUnfilteredMessagesNext;
        private bool _hasUnfilteredMessagesPrev;
        /// <summary>
        /// Forces RefreshDisplayMessages to rebuild even when the newest message is unchanged. It
        /// is set when the user filter is replaced, when messages arrive and after sending, and
        /// cleared once a rebuild starts.
        /// </summary>
        private bool _needRefreshMessages;
        /// <summary>
        /// Installed by SearchMessages and cleared by ClearCurrentViewFilter. While it is null,
        /// CurrentViewFilter falls back to a copy of UserFilter.
        /// </summary>
        private MessageFilter _customCurrentViewFilter;
        private MessageFilter _userFilter;
        /// <summary>
        /// Oldest date the server reported for this chat. A backward request that returned fewer
        /// messages than asked sets it. Backward paging stops once the oldest loaded message
        /// reaches it.
        /// </summary>
        private DateTime? _noMessagesBeforeDate;
        private bool _hasPrevMessages;
        private bool _hasNextMessages;
        /// <summary>
        /// Guard against overlapping AutoResponseCommand runs. A second execution while one is in
        /// progress returns at once.
        /// </summary>
        private volatile bool autoResponseClicked;

        public event EventHandler UpdateUI;

        public string ServerId { get; }

        public ObservableCollection<Message> DisplayedMessages { get; private set; }
        public ValueProperty<int> NumberOfNewMessages { get; private set; } = new ValueProperty<int>(0);
        public ValueProperty<int> DisplayBuffer { get; private set; }

        public Cached<MessageFilter> CurrentViewFilter { get; private set; }
        public CancellationToken ServerToken { get; }
        public Cached<bool> IsFilterApplied { get; private set; }
        public bool InvertedMessage { get; set; }

        public event EventHandler<List<Message>> NewMessages;

        /// <summary>
        /// True only when the view window has no begin or end date and the user filter has no date
        /// filtering, i.e. the view is anchored to the newest messages. DownloadLastMessages clears
        /// both dates and raises the change.
        /// </summary>
        public bool IsAutoScrollEnabled => CurrentViewFilter.Value.EndDate == null && CurrentViewFilter.Value.BeginDate == null && !UserFilter.HasDateFilteringEnabled;

        public MessageFilter UserFilter
        {
            get
            {
                return _userFilter;
            }
            set
            {
                // Moves the Updated subscription from the old filter to the new one, so only the
                // current filter re-evaluates IsFilterApplied.
                if (_userFilter != null)
                    _userFilter.Updated -= _userFilter_Updated;
                _userFilter = value;
                if (_userFilter != null)
                    _userFilter.Updated += _userFilter_Updated;
                _needRefreshMessages = true;
                // Null-conditional because the constructor assigns UserFilter before
                // IsFilterApplied is created.
                IsFilterApplied?.UpdateCache();
            }
        }

        private void _userFilter_Updated(object sender, EventArgs e)
        {
            IsFilterApplied?.UpdateCache();
        }

        public ValueProperty<double> HalfPageWidth { get; private set; }
        public ValueProperty<string> Text { get; private set; }
        public Cached<bool> CanModifySettings { get; private set; }
        public Cached<bool> CanWriteText { get; private set; }
        public Cached<bool> CanRecord { get; private set; }
        public Cached<bool> CanStopRecord { get; private set; }
        public Cached<bool> CanCancel { get; private set; }
        public Cached<bool> CanSend { get; private set; }
        public Cached<bool> CanAttachFiles { get; private set; }
        public Cached<IAudioService> Audio { get; private set; }
        public Cached<bool> HasNoMessages { get; set; }
        public Cached<bool> HasNewMessages { get; set; }

        public ValueProperty<bool> IsLoading { get; private set; }
        public ValueProperty<bool> IsSending { get; private set; }
        public ValueProperty<bool> IsRecording { get; private set; }
        public ValueProperty<MediaFile> Attachment { get; private set; }
        public ValueProperty<bool> IsSelectingAttachment { get; private set; }

        public ValueProperty<bool> IsKeyboardOpened { get; private set; }

        public bool RemoveAttachment { get; set; }
        public ValueProperty<string> WarningText { get; private set; }
        public ValueProperty<bool> InitFailed { get; private set; }
        public ValueProperty<string> RecordingTime { get; private set; }
        public ValueProperty<PermissionLevels> AccessLevel { get; private set; }
        public ValueProperty<bool> HaveNewMessages { get; private set; }
        public ICommand SendCommand { get; private set; }
        public ICommand RecordCommand { get; private set; }
        public ICommand StopRecordCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public Cached<bool> HasExtraButtons { get; private set; }
        public Cached<List<string>> ExtraButtons { get; private set; }
        public ICommand AutoResponseCommand { get; private set; }
        public Cached<bool> DisplayMessagesList { get; private set; }
        /// <summary>
        /// UI messages shown to this user, newest first. A message qualifies when ShowUIToUsers
        /// contains the user name, compared case-insensitively, or when that list is empty, meaning
        /// everyone.
        /// </summary>
        public IEnumerable<Message> LastUIMessages => _backMessages.Where(x => x.IsUIMessage && (x.ShowUIToUsers.Contains(_userName, StringComparer.CurrentCultureIgnoreCase) || x.ShowUIToUsers.Count == 0)).OrderByDescending(x => x.Date);

        public bool HasAccess(PermissionLevels level)
        {
            // Bit test requiring every bit of level. If AccessLevel holds only the Read and Write
            // bits, HasAccess(Write) is true, while a level combining Write and Modify is false.
            return (AccessLevel.Value & level) == level;
        }

        /// <summary>
        /// Latest message from someone else among those this user can see: non-UI messages, plus UI
        /// messages addressed to the user or to everyone. A message counts as someone else's when
        /// either the sender or the device ID differs, so the user's own messages from another
        /// device qualify. In inverted mode it takes the first match, because
        /// RefreshDisplayMessages reverses _backMessages in that mode.
        /// </summary>
        private Message LastMessage => !InvertedMessage ? _backMessages.Where(x => !x.IsUIMessage || (x.ShowUIToUsers.Contains(_userName, StringComparer.CurrentCultureIgnoreCase) || x.ShowUIToUsers.Count == 0)).LastOrDefault(x => !string.Equals(x.Sender, _userName, StringComparison.CurrentCultureIgnoreCase) || !string.Equals(x.DeviceID, _deviceId, StringComparison.CurrentCultureIgnoreCase)) : _backMessages.Where(x => !x.IsUIMessage || (x.ShowUIToUsers.Contains(_userName, StringComparer.CurrentCultureIgnoreCase) || x.ShowUIToUsers.Count == 0)).FirstOrDefault(x => !string.Equals(x.Sender, _userName, StringComparison.CurrentCultureIgnoreCase) || !string.Equals(x.DeviceID, _deviceId, StringComparison.CurrentCultureIgnoreCase));

        /// <summary>
        /// Order matters here. UserFilter is assigned before IsFilterApplied exists, and the audio
        /// service is resolved early so its recording time can be watched. Flags that read
        /// LastMessage or _backMessages (plain fields) are re-posted explicitly by
        /// RefreshDisplayMessages, since their DependsOn lists cannot name them. The event
        /// subscriptions made here are undone in Dispose.
        /// </summary>
        public MessagesPageContext(IMessagingProvider provider, string chatId, string serverId, CancellationToken serverToken, string userName, string deviceId)
        {
            _chatId = chatId;
            ServerId = serverId;
            ServerToken = serverToken;
            _userName = userName;
            _deviceId = deviceId;
            _backMessages = new List<Message>();
            _hasUnfilteredMessagesNext = false;
            _hasUnfilteredMessagesPrev = false;
            _needRefreshMessages = true;

            // The check comes after the plain fields are set but before any subscription, so a
            // null provider throws without hooking anything.
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            _provider = provider;
            _provider.MessageReceived += ProviderOnMessageReceived;
            _provider.MessageDeleted += ProviderOnMessageDeleted;

            AccessLevel = new ValueProperty<PermissionLevels>(PermissionLevels.Read);
            UserFilter = new MessageFilter();
            // A search filter takes priority. Otherwise the view uses a copy of UserFilter, so
            // paging edits to the window leave the user's own filter untouched.
            CurrentViewFilter = new Cached<MessageFilter>(() =>
            {
                return (_customCurrentViewFilter ?? UserFilter.Copy());
            });
            DisplayBuffer = new ValueProperty<int>(30);
            InitFailed = new ValueProperty<bool>(false);
            WarningText = new ValueProperty<string>();
            HalfPageWidth = new ValueProperty<double>(150);
            IsLoading = new ValueProperty<bool>(true);
            IsSending = new ValueProperty<bool>(false);
            IsRecording = new ValueProperty<bool>(false);
            IsSelectingAttachment = new ValueProperty<bool>(false);
            Attachment = new ValueProperty<MediaFile>();
            Text = new ValueProperty<string>();
            // Rejects any value longer than 500 characters; a 501-character value fails.
            Text.SetValidationMethod((string newValue) => { return newValue.Length <= MaxTextLength; });
            DisplayedMessages = new ObservableCollection<Message>();
            Audio = new Cached<IAudioService>(() => { return Kernel.Get<IAudioService>(true); });
            // The subscription is made before RecordingTime is created;
            // RecordingTime_PropertyChanged guards against that.
            Audio.Value.RecordingTime.PropertyChanged += RecordingTime_PropertyChanged;
            RecordingTime = new ValueProperty<string>();
            HaveNewMessages = new ValueProperty<bool>(false);
            IsKeyboardOpened = new ValueProperty<bool>(false);
            // Only date filtering counts as an applied filter here.
            IsFilterApplied = new Cached<bool>(() => { return UserFilter != null && UserFilter.HasDateFilteringEnabled; });
            CanModifySettings = new Cached<bool>(() => 
            { 
                return HasAccess(PermissionLevels.Modify) || HasAccess(PermissionLevels.ManageUsers); 
            }).DependsOn(AccessLevel);
            // The final clause disables typing while the latest incoming message has HideInput set
            // and IsAnswerAllowed still accepts an answer to it. Once a non-failed answer that
            // does not allow multiple answers references it, typing is enabled again.
            CanWriteText = new Cached<bool>(() =>
            {
                return !IsRecording.Value
                    && Attachment.Value == null
                    && !IsSelectingAttachment.Value
                    && string.IsNullOrEmpty(WarningText.Value)
                    && HasAccess(PermissionLevels.Write)
                    && CanSendText.Value
                    && !(LastMessage?.HideInput == true && IsAnswerAllowed(LastMessage.MessageID));
            }).DependsOn(IsRecording, Attachment, WarningText, IsSelectingAttachment, AccessLevel, CanSendText);
            // Recording needs an empty or whitespace-only text box and no pending or selected
            // attachment. It is also refused while recording, while sending, when a warning is
            // shown or without Write access, and it obeys the same HideInput rule as typing.
            CanRecord = new Cached<bool>(() =>
            {
                return string.IsNullOrWhiteSpace(Text.Value)
                    && !IsRecording.Value
                    && !IsSelectingAttachment.Value
                    && Audio.Value != null
                    && Attachment.Value == null
                    && !IsSending.Value
                    && string.IsNullOrEmpty(WarningText.Value)
                    && HasAccess(PermissionLevels.Write)
                    && CanRecordMessage.Value
                    && !(LastMessage?.HideInput == true && IsAnswerAllowed(LastMessage.MessageID));
            }).DependsOn(Text, IsRecording, Attachment, Audio, IsSending, WarningText, IsSelectingAttachment, AccessLevel, CanRecordMessage);
            // Stopping is only possible during a recording that is not being sent and while no
            // warning is shown.
            CanStopRecord = new Cached<bool>(() =>
            {
                return IsRecording.Value
                    && !IsSending.Value
                    && string.IsNullOrEmpty(WarningText.Value);
            }).DependsOn(IsRecording, IsSending, WarningText);
            // Cancel applies to a pending attachment, including a finished recording that
            // SetAttachment stored, when no send is running and no warning is shown.
            CanCancel = new Cached<bool>(() =>
            {
                return Attachment.Value != null
                    && !IsSending.Value
                    && string.IsNullOrEmpty(WarningText.Value);
            }).DependsOn(Attachment, IsSending, WarningText);
            // Needs non-blank text or an attachment, and is blocked while the keyboard is open. At
            // least one feature switch must be on. Unlike the input flags, it does not apply the
            // HideInput rule.
            CanSend = new Cached<bool>(() =>
            {
                return !(string.IsNullOrWhiteSpace(Text.Value) && Attachment.Value == null)
                    && !IsSending.Value
                    && string.IsNullOrEmpty(WarningText.Value)
                    && HasAccess(PermissionLevels.Write)
                    && !IsKeyboardOpened.Value
                    && (CanAttach.Value || CanSendText.Value || CanRecordMessage.Value);
            }).DependsOn(Text, Attachment, IsSending, WarningText, AccessLevel, IsKeyboardOpened, CanSendText, CanRecordMessage, CanAttach);
            // Attaching needs an empty text box and no recording, pending attachment, running
            // selection or send. It also needs Write access, the CanAttach switch and no warning,
            // and it obeys the HideInput rule.
            CanAttachFiles = new Cached<bool>(() =>
            {
                return string.IsNullOrWhiteSpace(Text.Value)
                    && !IsRecording.Value
                    && Attachment.Value == null
                    && !IsSelectingAttachment.Value
                    && !IsSending.Value
                    && string.IsNullOrEmpty(WarningText.Value)
                    && HasAccess(PermissionLevels.Write)
                    && CanAttach.Value
                    && !(LastMessage?.HideInput == true && IsAnswerAllowed(LastMessage.MessageID));
            }).DependsOn(Text, IsRecording, Attachment, IsSending, WarningText, IsSelectingAttachment, AccessLevel, CanAttach);
            ExtraButtons = new Cached<List<string>>(() =>
            {
                // Buttons of the latest incoming message, or an empty list when there is none.
                return MessageExtraButtons(LastMessage);
            });
            HasExtraButtons = new Cached<bool>(() =>
            {
                // True only when that message can still be answered and carries at least one
                // button.
                return LastMessage != null && IsAnswerAllowed(LastMessage.MessageID) && ExtraButtons.Value.Any();
            }).DependsOn(IsSending, WarningText, AccessLevel, CanSendText, ExtraButtons);
            DisplayMessagesList = new Cached<bool>(() =>
            {
                // The list is always shown while any user filtering is on. Otherwise it is shown
                // only when MessagingUIHelper reports the view type None.
                if (UserFilter != null && UserFilter.HasFilteringEnabled)
                    return true;
                else
                {
                    MessagingUIHelper.GetMessagesToDisplay(this, out var view);
                    return view == ViewTypes.None;
                }
            });
            HasNewMessages = new Cached<bool>(() => { return NumberOfNewMessages.Value > 0; }).DependsOn(NumberOfNewMessages);
            // True only when nothing is loaded under a date filter, which separates "the filter
            // matched nothing" from an unfiltered empty chat.
            HasNoMessages = new Cached<bool>(() => { return _backMessages.Count == 0 && UserFilter.HasDateFilteringEnabled; });
            AutoResponseCommand = new Command(AutoResponseCommand_Execute);
            SendCommand = new Command(SendCommand_Execute, () => CanSend.Value).DependsOn(CanSend);
            RecordCommand = new Command(RecordCommand_Execute, () => CanRecord.Value).DependsOn(CanRecord);
            StopRecordCommand = new Command(StopRecordCommand_Execute, () => CanStopRecord.Value).DependsOn(CanStopRecord);
            // Ends the recording state and drops the pending attachment. The file is deleted only
            // when SetAttachment marked it temporary.
            CancelCommand = new Command(() =>
            {
                IsRecording.Value = false;
                if (Attachment.Value != null && RemoveAttachment)
                    Kernel.Get<IFileService>(true).RemoveFile(Attachment.Value.FilePath);
                SetAttachment(null);
            }, () => CanCancel.Value).DependsOn(CanCancel);
        }

        public IEnumerable<Message> GetAnswers(Guid? messageId)
        {
            // Loaded messages whose ReferenceID equals the given id; a null id yields an empty
            // sequence.
            return messageId != null
                ? _backMessages.Where(x => x.ReferenceID == messageId)
                : Enumerable.Empty<Message>();
        }

        /// <summary>
        /// True when no warning is shown, the user has Write access, text sending is on and at
        /// least one id is given. No loaded message may already answer one of the ids unless that
        /// answer allows multiple answers or carries an error. Example: if reply R references X,
        /// does not allow multiple answers and has no Error, IsAnswerAllowed(X) is false; once
        /// R.Error is set it becomes true again, so the answer can be sent anew.
        /// </summary>
        public bool IsAnswerAllowed(params Guid[] messageIds)
        {
            var ids = messageIds.ToList() ?? new List<Guid>();
            var result = string.IsNullOrEmpty(WarningText.Value)
                 && HasAccess(PermissionLevels.Write)
                 && CanSendText.Value
                 && messageIds != null
                 && messageIds.Length > 0
                 && !_backMessages.Any(x => !x.AllowMultipleAnswers
                                            && string.IsNullOrEmpty(x.Error)
                                            && x.ReferenceID != null && ids.Contains(x.ReferenceID.Value));
            if (!result)
            {
                var enableM = _backMessages.FirstOrDefault(x => x.ReferenceID != null && ids.Contains(x.ReferenceID.Value));
                if (enableM != null)
                {
                    ids.ToList().IndexOf(enableM.ReferenceID.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// A null message or null Buttons both give a new empty list, so callers can use Any()
        /// directly.
        /// </summary>
        public List<string> MessageExtraButtons(Message m)
        {
            return m?.Buttons ?? new List<string>();
        }

        private void RecordingTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Returns early during construction, before RecordingTime exists, and when no audio
            // service was resolved.
            if (RecordingTime == null || Audio.Value == null)
                return;
            RecordingTime.Value = Audio.Value.RecordingTime.Value.ToString();
        }

        public void SetAttachment(MediaFile file)
        {
            IsSelectingAttachment.Value = false;
            Attachment.Value = file;
            // Only temporary files are flagged for removal. Cancel, Dispose and sending (through
            // RemoveDataFile) rely on this flag.
            RemoveAttachment = file != null && file.Temporary;
        }

        /// <summary>
        /// Wraps a loader for the page. It resets the failure state, runs the loader on the thread
        /// pool and turns any exception into WarningText, which disables every flag that requires
        /// an empty warning. Nested calls each catch their own errors, so a failing inner refresh
        /// sets the warning without aborting the outer loader.
        /// </summary>
        private async Task UpdateAsync(Func<Task> loadingFn, bool showLoadingIndicator = true)
        {
            try
            {
                if (showLoadingIndicator)
                    IsLoading.Value = true;
                InitFailed.Value = false;
                WarningText.Value = null;

                // The Func<Task> overload of Task.Run awaits the loader's own task, so its
                // exceptions reach the catch below.
                await Task.Run(loadingFn);
            }
            catch (Exception ex)
            {
                Messager.LogTrace("[MESSAGING]",$"UpdateAsync ERROR {ex.Message}");
                InitFailed.Value = true;
                WarningText.Value = "Messaging service error: " + Environment.NewLine + ex.Message;
            }
            finally
            {
                // RefreshDisplayMessages passes false, so nested refreshes do not switch the
                // indicator off while an outer load is still running.
                if (showLoadingIndicator)
                    IsLoading.Value = false;
            }
        }

        /// <summary>
        /// Asks the server for up to count messages between from and to. The returned list is used
        /// here only to maintain _noMessagesBeforeDate. Errors are logged and swallowed, so callers
        /// that start it without awaiting never see an exception.
        /// </summary>
        private async Task RequestMessages(int count, DateTime? from, DateTime? to)
        {
            try
            {
                if (_provider == null)
                    return;
                var list = await _provider.RequestMessages(ServerId, new DownloadMessagesParameters
                {
                    MaxCount = count,
                    ChatID = _chatId,
                    From = from,
                    To = to
                }, ServerToken);

                DateTime? minDate = list.Count > 0 ? list.Min(x => x.Date) : null as DateTime?;
                // Only a backward request (no from, an end date given) that came back short marks
                // the start of the history. Asking for 30 up to now and getting 12, the oldest at
                // 09:00, records 09:00; getting none records the requested end time.
                if (list.Count < count && from == null && to != null)
                {
                    _noMessagesBeforeDate = minDate != null ? minDate : to;
                    return;
                }

                // A later response holding a message older than the recorded bound clears it. With
                // no bound recorded, the lifted comparison is false and nothing changes.
                if (minDate != null && minDate < _noMessagesBeforeDate)
                    _noMessagesBeforeDate = null;
            }
            catch (Exception ex)
            {
                Messager.LogTrace("[MESSAGING]", ex, $"RequestMessages error: {count} FROM {from},{from?.Millisecond} TO {to},{to?.Millisecond}");
            }
        }

        public async Task DownloadLastMessages()
        {
            // Resets the window to the newest messages, which also re-enables auto scroll. It then
            // starts a server request for DisplayBuffer messages up to now without awaiting it and
            // refreshes from the local store right away.
            await UpdateAsync(async () =>
            {
                HaveNewMessages.Value = false;
                CurrentViewFilter.Value.Direction = Directions.Next;
                CurrentViewFilter.Value.BeginDate = null;
                CurrentViewFilter.Value.EndDate = null;
                OnPropertyChanged(nameof(IsAutoScrollEnabled));
                RequestMessages(DisplayBuffer.Value, null, DateTime.UtcNow).SilentRun();
                await RefreshDisplayMessages();
            }, true);
        }

        public async Task DownloadNextMessages(int loadCount = 3)
        {
            await UpdateAsync(async () =>
            {
                // In auto-scroll mode the view already shows the newest messages, so a refresh is
                // enough.
                if (IsAutoScrollEnabled)
                {
                    await RefreshDisplayMessages();
                    return;
                }
                if (_backMessages == null || _backMessages.Count == 0)
                {
                    await DownloadLastMessages();
                    return;
                }
                var lastMessage = _backMessages.OrderByDescending(x => x.Date).FirstOrDefault();
                var firstMessage = _backMessages.OrderBy(x => x.Date).FirstOrDefault();
                // Asks the local store for DisplayBuffer + loadCount messages forward from the
                // oldest loaded one. With DisplayBuffer 30 and loadCount 3, 33 are requested; if
                // 33 come back, TakeLast(30) starts at the fourth, so the window moves forward by
                // three messages.
                var filter = CurrentViewFilter.Value.Copy();
                filter.MaxCount = DisplayBuffer.Value + loadCount;
                filter.BeginDate = firstMessage.Date;
                filter.Direction = Directions.Next;
                filter.EndDate = null;

                var local = await _provider.GetLocalMessages(ServerId, _chatId, filter);
                var messages = local.ToList();
                var minDate = messages?.TakeLast(DisplayBuffer.Value).FirstOrDefault();

                CurrentViewFilter.Value.Direction = Directions.Next;
                CurrentViewFilter.Value.BeginDate = minDate?.Date;
                CurrentViewFilter.Value.EndDate = null;

                await RefreshDisplayMessages();
                // A short result means the local store has run out, so up to 100 more after the
                // newest returned message are requested from the server in the background.
                if (messages.Count < filter.MaxCount)
                {
                    var maxDate = messages.LastOrDefault();
                    if (maxDate == null)
                        return;
                    RequestMessages(100, maxDate.Date, null).SilentRun();
                }
            }, true);
        }

        public async Task DownloadPreviousMessages(int loadCount = 3)
        {
            await UpdateAsync(async () =>
            {
                if (_backMessages == null || _backMessages.Count == 0)
                {
                    await DownloadLastMessages();
                    return;
                }
                // Here firstMessage holds the newest loaded message and lastMessage the oldest
                // date. Paging stops once that oldest date equals the recorded start of history.
                var firstMessage = _backMessages.OrderByDescending(x => x.Date).FirstOrDefault();
                var lastMessage = _backMessages.OrderBy(x => x.Date).FirstOrDefault().Date;
                if (lastMessage == _noMessagesBeforeDate)
                    return;
                // Fetches DisplayBuffer + loadCount messages backward, ending at the newest loaded
                // one. The DisplayBuffer-th result becomes the new end of the window; with 30 and
                // 3, the 30th of 33.
                var filter = CurrentViewFilter.Value.Copy();
                filter.MaxCount = DisplayBuffer.Value + loadCount;
                filter.BeginDate = null;
                filter.Direction = Directions.Prev;
                filter.EndDate = firstMessage.Date;
                var local = await _provider.GetLocalMessages(ServerId, _chatId, filter);
                var messages = local.ToList();
                var maxDate = messages?.Take(DisplayBuffer.Value)?.LastOrDefault();
                // No local results fall back to loading the latest messages.
                if (maxDate == null)
                {
                    await DownloadLastMessages();
                    return;
                }

                CurrentViewFilter.Value.Direction = Directions.Prev;
                CurrentViewFilter.Value.BeginDate = null;
                CurrentViewFilter.Value.EndDate = maxDate.Date;

                await RefreshDisplayMessages();
                // A short local result triggers a background server request for up to 100 messages
                // before the first returned one.
                if (messages.Count < filter.MaxCount)
                {
                    var minDate = messages.FirstOrDefault();
                    if (minDate == null)
                        return;
                    RequestMessages(100, null, minDate.Date).SilentRun();
                }
            }, true);
        }
        /// <summary>
        /// Checks whether a page exists beyond the window in the Next direction. With no date
        /// bounds on the view it is already at the newest, so the answer is false. Otherwise it
        /// asks for DisplayBuffer + 3 messages forward from the oldest loaded one; more than
        /// DisplayBuffer results means something lies past the window. It may start a background
        /// server request.
        /// </summary>
        public async Task<bool> HasNextMessages()
        {
            if (_backMessages == null || _backMessages.Count == 0)
                return false;
            if (!CurrentViewFilter.Value.HasDateFilteringEnabled)
                return false;
            var displayBuffer = 3;
            IList<Message> local = new List<Message>();
            var firstMessage = _backMessages.OrderBy(x => x.Date).FirstOrDefault();
            var filter = CurrentViewFilter.Value.Copy();
            filter.MaxCount = DisplayBuffer.Value + displayBuffer;
            filter.BeginDate = firstMessage.Date;
            filter.EndDate = null;
            filter.Direction = Directions.Next;
            local = (await _provider.GetLocalMessages(ServerId, _chatId, filter)).ToList();
            if (local.Count < filter.MaxCount)
            {
                var maxDate = local.LastOrDefault();
                if (maxDate == null)
                    return false;
                RequestMessages(100, maxDate.Date, null).SilentRun();
            }
            if (!UserFilter.HasDateFilteringEnabled)
                return local.Count > DisplayBuffer.Value;

            // The first message past the window. With 33 results and DisplayBuffer 30, TakeLast(3)
            // starts at the 31st. With 30 or fewer it falls back to the last result.
            var lastMessage = (local.TakeLast(local.Count - DisplayBuffer.Value).FirstOrDefault()) ?? local.LastOrDefault();
            // If that message lies outside the user's date range, further paging would leave the
            // filter, so the unfiltered flag is set and false is returned.
            if ((UserFilter.EndDate != null && lastMessage.Date > UserFilter.EndDate) || UserFilter.BeginDate != null && lastMessage.Date < UserFilter.BeginDate)
            {
                _hasUnfilteredMessagesNext = true;
            }
            else
            {
                _hasUnfilteredMessagesNext = false;
            }
            return local.Count > DisplayBuffer.Value && !_hasUnfilteredMessagesNext;
        }
        /// <summary>
        /// Mirror of HasNextMessages in the Prev direction, without the view-date precondition. It
        /// returns false early once the oldest loaded message has reached the recorded start of
        /// history.
        /// </summary>
        public async Task<bool> HasPreviousMessages()
        {
            if (_backMessages == null || _backMessages.Count == 0)
                return false;
            var displayBuffer = 3;
            IList<Message> local = new List<Message>();
            var firstMessage = _backMessages.OrderByDescending(x => x.Date).FirstOrDefault();
            var lastMessage = _backMessages.OrderBy(x => x.Date).FirstOrDefault();
            if (_noMessagesBeforeDate != null && lastMessage.Date <= _noMessagesBeforeDate)
                return false;
            var filter = CurrentViewFilter.Value.Copy();
            filter.MaxCount = DisplayBuffer.Value + displayBuffer;
            filter.BeginDate = null;
            filter.EndDate = firstMessage.Date;
            filter.Direction = Directions.Prev;
            local = (await _provider.GetLocalMessages(ServerId, _chatId, filter)).ToList();
            if (local.Count < filter.MaxCount)
            {
                var minDate = local.FirstOrDefault();
                if (minDate == null)
                    return false;
                RequestMessages(100, null, minDate.Date).SilentRun();
            }
            if (!UserFilter.HasDateFilteringEnabled)
                return local.Count > DisplayBuffer.Value;

            // The nearest message before the window. With 33 results and DisplayBuffer 30, Take(3)
            // ends at the third. With 30 or fewer it falls back to the first result.
            var minMessage = local.Take(local.Count - DisplayBuffer.Value).LastOrDefault() ?? local.FirstOrDefault();
            if ((UserFilter.EndDate != null && minMessage.Date > UserFilter.EndDate) || UserFilter.BeginDate != null && minMessage.Date < UserFilter.BeginDate)
            {
                _hasUnfilteredMessagesPrev = true;
            }
            else
            {
                _hasUnfilteredMessagesPrev = false;
            }
            return !_hasUnfilteredMessagesPrev && local.Count > DisplayBuffer.Value;
        }
        /// <summary>
        /// Changes the caller's filter (MaxCount, Direction) and installs it as the custom view
        /// filter. It then awaits a server request over the filter's range, where a missing end
        /// means now, before refreshing. Unlike RequestMessages, provider errors here reach
        /// UpdateAsync and show in WarningText.
        /// </summary>
        public async Task SearchMessages(MessageFilter filter)
        {
            await UpdateAsync(async () =>
            {
                filter.MaxCount = DisplayBuffer.Value;
                filter.Direction = Directions.Next;
                _customCurrentViewFilter = filter;
                CurrentViewFilter.UpdateCache();
                await _provider.RequestMessages(ServerId,
                    new DownloadMessagesParameters
                    {
                        ChatID = _chatId,
                        MaxCount = DisplayBuffer.Value,
                        From = filter.BeginDate,
                        To = (filter.EndDate != null ? (DateTime)filter.EndDate : DateTime.UtcNow)
                    }, ServerToken);
                await RefreshDisplayMessages();
            }, true);
        }

        private async Task RefreshDisplayMessages()
        {
            // Main rebuild of the displayed list. It reads the local store through the view window
            // narrowed by the user's date filter and keeps hidden messages only in the back list.
            // It links visible messages and adds load buttons or markers, then publishes a new
            // collection.
            await UpdateAsync(async () =>
            {
                var memlastMessage = _backMessages?.ToList()?.OrderByDescending(x => x.Date)?.FirstOrDefault();

                CurrentViewFilter.Value.MaxCount = DisplayBuffer.Value;
                UserFilter.MaxCount = DisplayBuffer.Value;
                var viewFilter = CurrentViewFilter.Value.Copy();
                // Narrows the window to the intersection of both filters: the later begin and the
                // earlier end win. A view starting at 08:00 and a user filter starting at 09:00
                // give 09:00; a view with no end and a user end of 18:00 give 18:00.
                if (UserFilter.BeginDate != null)
                {
                    if (viewFilter.BeginDate == null || viewFilter.BeginDate < UserFilter.BeginDate)
                    {
                        viewFilter.BeginDate = UserFilter.BeginDate;
                    }
                }
                if (UserFilter.EndDate != null)
                {
                    if (viewFilter.EndDate == null || viewFilter.EndDate > UserFilter.EndDate)
                    {
                        viewFilter.EndDate = UserFilter.EndDate;
                    }
                }

                var loc = await _provider.GetLocalMessages(ServerId, _chatId, viewFilter);

                var local = new List<Message>(loc);

                // The newest result is taken before any reversal, so the comparison below does not
                // depend on display order.
                var lastMessage = local.OrderByDescending(x => x.Date).FirstOrDefault();


                if (InvertedMessage)
                    local.Reverse();

                // With no forced refresh and the same newest message as before, the current
                // display is kept. Changes that leave the newest message unchanged are therefore
                // shown only after _needRefreshMessages is set.
                if (!_needRefreshMessages && Equals(memlastMessage, lastMessage))
                    return;
                if (_needRefreshMessages)
                    _needRefreshMessages = false;

                Message prev = null;
                // Hidden messages stay in _backMessages, so IsAnswerAllowed and LastMessage still
                // see them. They are removed only from the displayed list, and each visible
                // message's Previous skips over them.
                _backMessages = new List<Message>(local);
                // make prev reference
                foreach (var message in _backMessages)
                {
                    if (message.IsHidden)
                    {
                        local.Remove(message);
                    }
                    else
                    {
                        message.Previous = prev;
                        prev = message;
                    }
                }
                // refresh views
                HasNoMessages.UpdateCache();
                // These checks set the unfiltered flags that choose between markers below, and
                // they may start background server requests.
                _hasNextMessages = await HasNextMessages();
                _hasPrevMessages = await HasPreviousMessages();

                // In normal order the Next button goes at the end and the Prev button at the
                // start; inverted mode swaps the ends. A marker appears only under date filtering,
                // when paging stopped at the filter edge and something is loaded.
                if (!InvertedMessage)
                {
                    // add load buttons
                    if (_hasNextMessages)
                        local.Add(new LoadNextMessagesButton());
                    else if (UserFilter.HasDateFilteringEnabled && _hasUnfilteredMessagesNext && _backMessages.Count > 0)
                        local.Add(new NoMoreFilterLoadingTextNext());
                    if (_hasPrevMessages)
                        local.Insert(0, new LoadPrevMessagesButton());
                    else if (UserFilter.HasDateFilteringEnabled && _hasUnfilteredMessagesPrev && _backMessages.Count > 0)
                        local.Insert(0, new NoMoreFilterLoadingTextPrev());
                }
                else
                {
                    // add load buttons
                    if (_hasNextMessages)
                        local.Insert(0, new LoadNextMessagesButton());
                    else if (UserFilter.HasDateFilteringEnabled && _hasUnfilteredMessagesNext && _backMessages.Count > 0)
                        local.Insert(0, new NoMoreFilterLoadingTextNext());
                    if (_hasPrevMessages)
                        local.Add(new LoadPrevMessagesButton());
                    else if (UserFilter.HasDateFilteringEnabled && _hasUnfilteredMessagesPrev && _backMessages.Count > 0)
                        local.Add(new NoMoreFilterLoadingTextPrev());
                }

                // show
                DisplayedMessages = new ObservableCollection<Message>(local);
                // A new collection replaces the old one, so a property change is posted. The flags
                // that read LastMessage or _backMessages are then re-posted, because their
                // DependsOn lists cannot track those fields.
                PostPropertyChanged(nameof(DisplayedMessages));
                ExtraButtons.PostUpdateCache();
                CanWriteText.PostUpdateCache();
                CanRecord.PostUpdateCache();
                CanAttachFiles.PostUpdateCache();
                DisplayMessagesList.PostUpdateCache();
                UpdateUI?.Invoke(this, EventArgs.Empty);
            }, false);
        }

        /// <summary>
        /// async void event handler, so every failure is logged here. It forces a rebuild, then
        /// preloads media, raises NewMessages and raises the unread count.
        /// </summary>
        private async void ProviderOnMessageReceived(object sender, NewMessagesEventArgs e)
        {
            try
            {
                _needRefreshMessages = true;
                await RefreshDisplayMessages();
                await PreloadMessages(e.Messages);
                OnNewMessages(e.Messages);
                // Counts messages from others, where the sender or device differs. Three messages
                // with one from this user on this device add 2.
                NumberOfNewMessages.Value += e.Messages.Where(x => !string.Equals(x.Sender, _userName, StringComparison.CurrentCultureIgnoreCase) || !string.Equals(x.DeviceID, _deviceId, StringComparison.CurrentCultureIgnoreCase)).Count();
            }
            catch (Exception ex)
            {
                Messager.LogTrace("[MESSAGING]", string.Format("ProviderOnMessageReceived ERROR: {0}", ex));
            }
        }

        private async void ProviderOnMessageDeleted(object sender, DeletedMessagesEventArgs e)
        {
            // Acts only when some deleted message belongs to this chat and at least one of them is
            // among the loaded messages, matched by Message equality.
            if (e.Messages.Any(q => q.ChatID == _chatId))
            {
                var intersectMessages = e.Messages.Intersect(_backMessages).Count();
                
                if (intersectMessages > 0)
                {
                    Messager.LogTrace("[MESSAGING]", "ProviderOnMessageDeleted " + e.Messages.FirstOrDefault()?.Text);
                    await RefreshDisplayMessages();
                    // Refills the window by the number removed: a window with an end date pages
                    // forward, one with only a begin date pages backward, and one at the newest is
                    // only refreshed.
                    if (CurrentViewFilter.Value.EndDate != null)
                        await DownloadNextMessages(intersectMessages);
                    else if (CurrentViewFilter.Value.BeginDate != null)
                        await DownloadPreviousMessages(intersectMessages);
                }
            }
        }

        private void OnNewMessages(List<Message> messages)
        {   
            NewMessages?.Invoke(this, messages);
        }

        /// <summary>
        /// Starts downloads for newly delivered media. Placeholders, messages the user already
        /// requested or that failed, and empty, video or document media are skipped. Each message
        /// has its own try, so one failure does not stop the rest.
        /// </summary>
        private async Task PreloadMessages(IList<Message> messages)
        {
            foreach (var message in messages)
            {
                try
                {
                    if (message == null)
                        continue;
                    if (message is LoadNextMessagesButton
                        || message is LoadPrevMessagesButton
                        || message is NoMoreFilterLoadingTextPrev
                        || message is NoMoreFilterLoadingTextNext)
                        continue;
                    // do not auto preload at delivering, if user requested it manually or if there is a download error
                    if (message.DownloadRequested || !string.IsNullOrEmpty(message.Error))
                        continue;
                    // skip empty or large files
                    if (message.MediaType == MediaTypes.Empty
                        || message.MediaType == MediaTypes.Video
                        || message.MediaType == MediaTypes.Document)
                        continue;
                    await EnqueueDownload(message);
                }
                catch (Exception ex)
                {
                    Messager.LogError("[MESSAGING]", ex, "Unable to preload message");
                }
            }
        }

        public Task<bool> EnqueueDownload(Message msg)
        {
            return _provider.EnqueueDownload(msg, msg, ServerToken);
        }

        public Task CancelDownloading(Message msg)
        {
            return _provider.CancelDownloading(msg);
        }

        /// <summary>
        /// Throws for non-audio messages and while the file is still downloading.
        /// </summary>
        public void TogglePlayAudio(Message msg)
        {
            if (msg.MediaType != MediaTypes.Audio)
                throw new ArgumentException("Incorrect MediaType");
            if (msg.IsDownloading.Value)
                throw new ArgumentException("Message is still downloading");

            var player = Kernel.Get<IAudioService>(true);
            try
            {
                // Stops when this message is marked playing or the player is busy with any audio,
                // so tapping another message while one plays only stops the current one.
                if (msg.IsPlaying.Value || player.Playing)
                {
                    player.StopAudio();
                }
                else
                {
                    // Plays from DataFile; the completion callback clears IsPlaying when playback
                    // ends.
                    player.PlayAudio(new MediaFile { Type = MediaTypes.Audio, FilePath = msg.DataFile, Extension = msg.Type }, () => { msg.IsPlaying.Value = false; });
                }
            }
            finally
            {
                // Runs even when play or stop throws, keeping the message's flag in step with the
                // player.
                msg.IsPlaying.Value = player.Playing;
            }
        }

        /// <summary>
        /// Deletes from the store first, then removes the displayed entry matched by UID from both
        /// lists. A message not in DisplayedMessages, such as a hidden one, stays in the back list
        /// until the next rebuild.
        /// </summary>
        public async Task DeleteMessage(Message message)
        {
            await _provider.DeleteLocalMessage(message);
            var dmessage = DisplayedMessages.FirstOrDefault(q => q.UID == message.UID);
            if (dmessage != null)
                DisplayedMessages.Remove(dmessage);
            if (dmessage != null)
                _backMessages.Remove(dmessage);
        }

        /// <summary>
        /// IsSending stays true for the whole enqueue, which disables the send, record and attach
        /// flags. The file size is read from DataFile before the message is enqueued.
        /// </summary>
        public async Task Send(Message message)
        {
            try
            {
                IsSending.Value = true;
                message.TotalBytes = Kernel.Get<IFileService>(true).GetFileSize(message.DataFile);
                await _provider.EnqueueSend(message, message.DataFile, message, ServerToken);
            }
            finally
            {
                IsSending.Value = false;
            }
        }

        /// <summary>
        /// Turns a value into text plus a type name for the hidden Set and Context payloads. null
        /// gives (null, "string"). A TimeSpan is read as today's local time and converted to a UTC
        /// time of day, so 09:30 at a local offset of +02:00 becomes "07:30:00". A DateTime is
        /// written in UTC round-trip "O" format.
        /// </summary>
        private (string, string) ConvertValue(object obj)
        {
            if (obj == null)
                return (null, "string");
            else if (obj is TimeSpan)
            {
                var time = (TimeSpan)obj;
                return (DateTime.Today.Add(time).ToUniversalTime().TimeOfDay.ToString(@"hh\:mm\:ss"), "time");
            }
            else if (obj is DateTime)
            {
                var time = (DateTime)obj;
                return (time.ToUniversalTime().ToString("O", System.Globalization.CultureInfo.InvariantCulture), "datetime");
            }
            else if (obj is string)
                return ((string)obj, "string");
            else
            {
                // Other values are JSON-serialized. short and long share the "int" label, and
                // unknown types carry their full type name.
                var serialized = JsonConvert.SerializeObject(obj);
                if (obj is float)
                    return (serialized, "float");
                else if (obj is double)
                    return (serialized, "double");
                else if (obj is decimal)
                    return (serialized, "decimal");
                else if (obj is int)
                    return (serialized, "int");
                else if (obj is short)
                    return (serialized, "int");
                else if (obj is long)
                    return (serialized, "int");
                else
                    return (serialized, obj.GetType().FullName);
            }
        }
        /// <summary>
        /// Payload wrapper for AutoResponseCommand; its Data is sent in a hidden Context message.
        /// </summary>
        public class MessageContext
        {
            public object Data { get; set; }
        }
        /// <summary>
        /// Sends an automatic reply from one of five parameter shapes; any other shape throws
        /// NotSupportedException, which the catch reports. Every early return still passes through
        /// finally, which releases the guard.
        /// </summary>
        private async void AutoResponseCommand_Execute(object x)
        {
            if (autoResponseClicked)
                return;
            try
            {
                autoResponseClicked = true;

                var message = new Message
                {
                    MessageID = Guid.NewGuid(),
                    ChatID = _chatId,
                    ServerID = ServerId,
                    DateOffset = DateTimeOffset.UtcNow,
                    Sender = _userName,
                    DeviceID = _deviceId,
                    Type = "text",
                    IsDownloaded = true
                };
                // A plain string answers the latest incoming message and is dropped when that
                // message can no longer be answered.
                if (x is string)
                {
                    var reffered = LastMessage?.MessageID;
                    if (reffered != null && !IsAnswerAllowed(reffered.Value))
                        return;
                    message.Text = (string)x;
                    message.ReferenceID = reffered.Value;
                }
                else if (x is ValueTuple<MediaFile, Guid>)
                {
                    var value = (ValueTuple<MediaFile, Guid>)x;
                    // For the tuple shapes, Guid.Empty skips the answer check.
                    if (value.Item2 != Guid.Empty && !IsAnswerAllowed(value.Item2))
                        return;
                    message.Type = value.Item1.Extension;
                    message.Text = value.Item1.FileName;
                    message.DataFile = value.Item1.FilePath;
                    message.RemoveDataFile = RemoveAttachment;
                    message.ReferenceID = value.Item2;
                }
                else if (x is ValueTuple<string, object, Guid>)
                {
                    // Sends a hidden key/value assignment. The referenced id travels only in the
                    // ref attribute of the Set element, not in ReferenceID.
                    var value = (ValueTuple<string, object, Guid>)x;
                    if (value.Item3 != Guid.Empty && !IsAnswerAllowed(value.Item3))
                        return;
                    var (data, type) = ConvertValue(value.Item2);
                    message.Type = "hidden";
                    message.Text = data;
                    message.Extra = new XElement("Set"
                        , new XAttribute("ref", value.Item3)
                        , new XElement("Var", new XAttribute("key", value.Item1), new XAttribute("type", type)) { Value = data }
                    ).ToString();
                }
                else if (x is MessageContext)
                {
                    // Context payloads skip the answer check. Text holds Data's ToString form,
                    // while the Data element holds ConvertValue's form, e.g. UTC for dates.
                    var msg = (MessageContext)x;
                    var (data, _) = ConvertValue(msg.Data);
                    message.Type = "hidden";
                    message.Text = msg.Data?.ToString();
                    message.Extra = new XElement("Context"
                        , new XAttribute("type", "Alarm")
                        , new XAttribute("actions", "")
                        , new XElement("Data") { Value = data }
                    ).ToString();
                }
                else if (x is ValueTuple<string, Guid>)
                {
                    var value = (ValueTuple<string, Guid>)x;
                    if (value.Item2 != Guid.Empty && !IsAnswerAllowed(value.Item2))
                        return;
                    message.Text = value.Item1;
                    message.ReferenceID = value.Item2;
                }
                else
                    throw new NotSupportedException($"Parameter type is not supported: {x}");

                await Send(message);
                _needRefreshMessages = true;
                OnNewMessages(new List<Message> { message });
                SetAttachment(null);
                // Keeps the guard set for another 100 ms, so a repeated tap in that interval is
                // ignored.
                await Task.Delay(100);
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
            finally
            {
                autoResponseClicked = false;
            }
        }

        private async void SendCommand_Execute()
        {
            try
            {
                // Ignored while a load is running.
                if (IsLoading.Value)
                    return;
                var message = new Message
                {
                    MessageID = Guid.NewGuid(),
                    ChatID = _chatId,
                    ServerID = ServerId,
                    DateOffset = DateTimeOffset.UtcNow,
                    Sender = _userName,
                    DeviceID = _deviceId,
                    IsDownloaded = true
                };
                // A pending attachment takes priority, and the text is not sent with it. Text only
                // is sent when it is not blank.
                if (Attachment.Value == null)
                {
                    if (string.IsNullOrWhiteSpace(Text.Value))
                        return;
                    message.Type = "text";
                    message.Text = Text.Value;
                }
                else
                {
                    message.Type = Attachment.Value.Extension;
                    message.Text = Attachment.Value.FileName;
                    message.DataFile = Attachment.Value.FilePath;
                    message.RemoveDataFile = RemoveAttachment;
                }
                await Send(message);
                _needRefreshMessages = true;
                OnNewMessages(new List<Message> { message });
                // Cleared only after a successful Send, so the text and attachment survive a
                // failure for another try.
                Text.Value = string.Empty;
                SetAttachment(null);
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        private void StopRecordCommand_Execute()
        {
            try
            {
                if (Audio.Value == null)
                    return;
                // The finished recording becomes the pending attachment. On failure the attachment
                // is cleared, and IsRecording is reset in every case.
                var media = Audio.Value.StopRecording();
                SetAttachment(media);
            }
            catch (Exception ex)
            {
                SetAttachment(null);
                Messager.Error(ex);
            }
            finally
            {
                IsRecording.Value = false;
            }
        }

        private void Audio_OnError(object sender, Exception e)
        {
            // Runs through the command so a recording error takes the same stop path as a manual
            // stop.
            StopRecordCommand.Execute(null);
            Messager.Error(e, "Recording error");
        }

        private async void RecordCommand_Execute()
        {
            try
            {
                if (Audio.Value == null)
                    return;
                if (await Audio.Value.IsPermissionGranted())
                {
                    // Set before StartRecording so the dependent flags switch as recording begins.
                    // If starting throws, the catch resets it.
                    IsRecording.Value = true;
                    // One handler per context, whatever the number of recordings.
                    Audio.Value.OnError -= Audio_OnError;
                    Audio.Value.OnError += Audio_OnError;
                    Audio.Value.StartRecording();
                }
                else
                {
                    Messager.Toast(Resources.GetString("ExceptionMicrophoneNotAllowed"));
                }
            }
            catch (Exception ex)
            {
                IsRecording.Value = false;
                Messager.Error(ex);
            }
        }
        #region IDisposable
        /// <summary>
        /// Standard dispose pattern. Only the managed branch does any work.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            // Pauses audio and detaches every handler the constructor and RecordCommand
            // registered. It deletes a temporary pending attachment, logging instead of throwing
            // on failure, and empties both lists.
            if (!disposing)
                return;
            Audio.Value?.Pause();
            if (Audio.Value != null)
                Audio.Value.OnError -= Audio_OnError;
            if (Audio.Value?.RecordingTime != null)
                Audio.Value.RecordingTime.PropertyChanged -= RecordingTime_PropertyChanged;
            if (_provider != null)
            {
                _provider.MessageReceived -= ProviderOnMessageReceived;
                _provider.MessageDeleted -= ProviderOnMessageDeleted;
            }
            if (Attachment.Value != null && RemoveAttachment)
            {
                try
                {
                    Kernel.Get<IFileService>(true).RemoveFile(Attachment.Value.FilePath);
                }
                catch (Exception ex)
                {
                    Messager.LogError("[MESSAGING]", ex, "Unable to delete temporary file");
                }
            }
            SetAttachment(null);
            DisplayedMessages?.Clear();
            _backMessages?.Clear();
        }
        #endregion

        public void ClearCurrentViewFilter()
        {
            // Drops the search filter so CurrentViewFilter again derives from a copy of
            // UserFilter. No refresh is started here.
            _customCurrentViewFilter = null;
            CurrentViewFilter.UpdateCache();
        }
    }
}
