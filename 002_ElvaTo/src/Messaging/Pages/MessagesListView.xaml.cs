/*
 * Shows a chat's messages in a list bound to a MessagesPageContext, and keeps scrolling, a "last
 * message not visible" flag and a new-message counter in step with that context. Initialize must
 * run before OnAppearing. OnAppearing downloads the latest messages, or runs a date-filtered
 * search, and InitMessageList binds the list's ItemsSource to the context. Events from the context
 * and from the server health manager drive auto-scroll, an attachment preview and the warning
 * text. The laid-out width and an attachment set while no context exists are held in fields and
 * passed to the context once Initialize supplies it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Core.EventArg;
using ElvaTo.CustomControls.Lists;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Helpers;
using ElvaTo.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Message = Messaging.Shared.Models.Message;
using PermissionLevels = Messaging.Shared.Models.PermissionLevels;

namespace ElvaTo.Messaging.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagesListView : ContentView, IDisappearable, IDisposable
    {
        /// <summary>
        /// GoToLastMessages rebinds the list only while this is true; OnAppearing sets it back to
        /// true on every appearance.
        /// </summary>
        public bool FirstRun { get; private set; } = true;
        public MessagesPageContext Manager { get; private set; }
        public Chat Chat { get; private set; }
        /// <summary>
        /// Recomputed only when UpdateCache is called, which UpdateChat and Initialize do after
        /// replacing Chat; a null Chat gives Transparent.
        /// </summary>
        public Cached<Color> ChatColor { get; }
        /// <summary>
        /// Created in Initialize, because it reads the context's HasNewMessages and must be rebuilt
        /// for each context.
        /// </summary>
        public Cached<bool> HasCounterDisplayed { get; private set; }
        /// <summary>
        /// Set to true when a row leaves view and to false when a row near the end appears or the
        /// view is scrolled down.
        /// </summary>
        public ValueProperty<bool> IsLastMessageNotVisible { get; private set; }
        public ValueProperty<bool> IsLoaded { get; private set; }
        public Net.Shared.Property.Command ScrollDownCommand { get; private set; }
        public Net.Shared.Property.Command AttachFilesCommand { get; private set; }

        /// <summary>
        /// Stays NaN until the first size allocation, so Initialize can tell whether a width is
        /// already available to pass on.
        /// </summary>
        private double _width = double.NaN;
        /// <summary>
        /// Holds a file set while no context existed; Initialize forwards it and then clears it.
        /// </summary>
        private MediaFile _attachment;
        /// <summary>
        /// Resolved and subscribed once, on the first Initialize call, and released in Dispose.
        /// </summary>
        private IServerHealthManager _healthManager = null;

        /// <summary>
        /// These properties are created before InitializeComponent, so they already exist when the
        /// XAML is loaded.
        /// </summary>
        public MessagesListView()
        {
            IsLoaded = new ValueProperty<bool>(false);
            ChatColor = new Cached<Color>(() =>
            {
                return Chat != null ? Color.FromHex(Chat.ColorString) : Color.Transparent;
            });
            IsLastMessageNotVisible = new ValueProperty<bool>(false);

            ScrollDownCommand = new Net.Shared.Property.Command(async () => await OnScrollDown_Execute());

            this.InitializeComponent();

            // Selection is cleared as soon as it happens, so no row stays highlighted; taps go to
            // Handle_ItemTapped instead.
            messagesList.ItemSelected += (s, e) => ((ListView)s).SelectedItem = null;
            messagesList.ItemTapped += Handle_ItemTapped;
            messagesList.ItemAppearing += MessagesList_ItemAppearing;
            messagesList.ItemDisappearing += MessagesList_ItemDisappearing;
        }

        /// <summary>
        /// Needs Initialize to have run first, because it writes the chat's access level into
        /// Manager.
        /// </summary>
        public void UpdateChat(Chat chat)
        {
            Chat = chat;

            Manager.AccessLevel.Value = (PermissionLevels)Chat.UserAccessLevel;
            ChatColor.UpdateCache();
        }

        /// <summary>
        /// Later calls add new context subscriptions but reuse the same health manager
        /// subscription; Dispose removes both kinds.
        /// </summary>
        public void Initialize(MessagesPageContext manager, Chat chat)
        {
            if (_healthManager == null)
            {
                _healthManager = Kernel.Get<IServerHealthManager>(true);
                _healthManager.StatusChanged += _healthManager_StatusChanged;
            }

            Chat = chat;
            Manager = manager;
            Manager.NewMessages += Manager_NewMessages;
            Manager.Attachment.PropertyChanged += AttachmentChanged;

            Manager.AccessLevel.Value = (PermissionLevels)Chat.UserAccessLevel;
            Manager.DisplayBuffer.Value = 100;

            ChatColor.UpdateCache();
            
            // The command is enabled only when a context exists and allows attaching, and
            // DependsOn re-evaluates it whenever CanAttachFiles changes.
            AttachFilesCommand = new Net.Shared.Property.Command(AttachFilesCommand_Execute, () => Manager != null && Manager.CanAttachFiles.Value)
                .DependsOn(Manager.CanAttachFiles);
            // Change notification is raised because the command is replaced after the XAML has
            // already read the property.
            OnPropertyChanged(nameof(AttachFilesCommand));

            HasCounterDisplayed = new Cached<bool>(() => Manager.HasNewMessages.Value)
                .DependsOn(Manager?.HasNewMessages);
            OnPropertyChanged(nameof(HasCounterDisplayed));

            // Now that Manager is set, SetAttachment forwards the held file, or null if none was
            // held, to the context.
            SetAttachment(_attachment);
            _attachment = null;

            // Applies a width that arrived before the context existed, with the same offset as
            // OnSizeAllocated: a width of 400 gives 325.
            if (!double.IsNaN(_width))
                Manager.HalfPageWidth.Value = _width - 75;
        }

        /// <summary>
        /// Ignores events that are not messaging updates or that concern another server. An empty
        /// status while initialization has failed and nothing is loading starts a reload without
        /// awaiting it, then still writes the empty status. Any non-empty status while
        /// initialization has failed returns before the warning text is touched, as does an empty
        /// status while a load is running.
        /// </summary>
        private void _healthManager_StatusChanged(object sender, ServerHealthEventArgs e)
        {
            try
            {
                if (!e.IsMessagingUpdate || Manager == null || e.Server.Id != Manager.ServerId)
                {
                    return;
                }

                if (string.IsNullOrEmpty(e.Status) && Manager.InitFailed.Value && !Manager.IsLoading.Value)
                {
                    GoToLastMessages().SilentRun();
                }
                else if (Manager.InitFailed.Value)
                {
                    return;
                }

                Manager.WarningText.Value = e.Status;
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", ex, null);
            }
        }

        /// <summary>
        /// Removes only the handlers Initialize added; Manager is kept.
        /// </summary>
        public void Dispose()
        {
            if (Manager != null)
            {
                Manager.NewMessages -= Manager_NewMessages;
                Manager.Attachment.PropertyChanged -= AttachmentChanged;
            }

            if (_healthManager != null)
            {
                _healthManager.StatusChanged -= _healthManager_StatusChanged;
                _healthManager = null;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The width is stored before the null check so that Initialize can apply it later.
            _width = width;

            if (Manager == null)
                return;
            
            Manager.HalfPageWidth.Value = _width - 75;
        }

        /// <summary>
        /// IsLoaded is set before the chat check, so a deleted or missing chat still counts as
        /// loaded. An active date filter leads to a search with a copy of the user filter;
        /// otherwise the latest messages are downloaded.
        /// </summary>
        public async void OnAppearing()
        {
            FirstRun = true;
            IsLoaded.Value = true;

            if (Chat == null || Chat.Deleted)
                return;

            if (Manager.UserFilter.HasDateFilteringEnabled)
            {
                await GoToFilteredMessages(Manager.UserFilter.Copy());
            }
            else
            {
                await GoToLastMessages();
            }
        }

        public void OnDisappearing()
        {

        }

        /// <summary>
        /// The scroll in finally runs even when the download throws; the exception still reaches
        /// the caller.
        /// </summary>
        private async Task GoToLastMessages()
        {
            try
            {
                await Manager?.DownloadLastMessages();
                if (FirstRun)
                    InitMessageList();
            }
            finally
            {
                ScrollToEnd(true);
            }
        }

        /// <summary>
        /// With a date filter active, the user is first asked to leave filtering. If they decline,
        /// nothing is reloaded, but the flag is still cleared.
        /// </summary>
        private async Task OnScrollDown_Execute()
        {
            if (Manager == null)
                return;

            bool doIt = !Manager.UserFilter.HasDateFilteringEnabled;
            if (!doIt)
            {
                doIt = await StopFilteringMode();
            }

            if (doIt)
                await GoToLastMessages();
            IsLastMessageNotVisible.Value = false;
        }

        /// <summary>
        /// Downloads 10 newer messages, then scrolls msg to the edge the new messages grow away
        /// from: End in the normal layout, Start when inverted. It scrolls only if msg is still in
        /// the list after the download.
        /// </summary>
        public async Task GoToNextMessages(Message msg)
        {
            await Manager.DownloadNextMessages(10);

            if (Manager == null)
                return;

            if (msg != null && messagesList.ItemsSource.OfType<Message>().Contains(msg))
            {
                if (!AppConfiguration.Config.InvertedMessages)
                    messagesList.ScrollTo(msg, ScrollToPosition.End, false);
                else if (AppConfiguration.Config.InvertedMessages)
                    messagesList.ScrollTo(msg, ScrollToPosition.Start, false);
            }
        }

        /// <summary>
        /// Mirror of GoToNextMessages: after 10 older messages arrive, msg is placed at Start, or
        /// at End when inverted.
        /// </summary>
        public async Task GoToPrevMessages(Message msg)
        {
            await Manager.DownloadPreviousMessages(10);

            if (Manager == null)
                return;

            if (msg != null && messagesList.ItemsSource.OfType<Message>().Contains(msg))
            {
                if (!AppConfiguration.Config.InvertedMessages)
                    messagesList.ScrollTo(msg, ScrollToPosition.Start, false);
                else if (AppConfiguration.Config.InvertedMessages)
                    messagesList.ScrollTo(msg, ScrollToPosition.End, false);
            }
        }

        /// <summary>
        /// Rebinds the list after the search, so the results show whether or not FirstRun is set.
        /// </summary>
        public async Task GoToFilteredMessages(MessageFilter filter)
        {
            await Manager.SearchMessages(filter);
            InitMessageList();

            // Without a date filter the view anchors at the beginning of the results. With a
            // filter, a begin date shows the start of the results.
            var isScrollAtTheBegining = Manager.UserFilter.HasDateFilteringEnabled ? filter.BeginDate != null : true;

            // The inverted layout swaps the ends, so "beginning" is the last item of the source
            // there. For example, a filter with a BeginDate in the normal layout makes the first
            // displayed message visible.
            if (!AppConfiguration.Config.InvertedMessages)
                messagesList.ScrollTo(isScrollAtTheBegining
                                                    ? Manager.DisplayedMessages.OfType<Message>().FirstOrDefault()
                                                    : Manager.DisplayedMessages.OfType<Message>().LastOrDefault(),
                                                    ScrollToPosition.MakeVisible, false);
            else
                messagesList.ScrollTo(isScrollAtTheBegining
                                                    ? Manager.DisplayedMessages.OfType<Message>().LastOrDefault()
                                                    : Manager.DisplayedMessages.OfType<Message>().FirstOrDefault(),
                                                    ScrollToPosition.MakeVisible, false);

        }

        /// <summary>
        /// Scrolls only when the context allows auto-scroll, using the 300 ms delayed scroll.
        /// </summary>
        private void Manager_NewMessages(object sender, List<Message> e)
        {
            if (Manager == null)
            {
                return;
            }

            if (Manager.IsAutoScrollEnabled)
                ScrollToEnd();
        }

        /// <summary>
        /// Returns false when there is no context, both before and after the dialog, or when the
        /// user declines. On confirmation it clears only the date part of the filter, so the
        /// caller's reload then fetches the latest messages.
        /// </summary>
        private async Task<bool> StopFilteringMode()
        {
            if (Manager == null)
                return false;

            var confirm = await Messager.Question(AppResources.QuestionConfirmQuitFiltering);
            if (Manager == null)
                return false;

            if (confirm)
            {
                Manager.UserFilter?.ClearDateFiltering();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The binding names DisplayedMessages on Manager with an explicit Source, so it follows
        /// that property without depending on this view's BindingContext.
        /// </summary>
        private void InitMessageList()
        {
            Binding b = new Binding(nameof(Manager.DisplayedMessages))
            {
                Source = Manager
            };
            messagesList.SetBinding(ListView.ItemsSourceProperty, b);
        }

        /// <summary>
        /// The newest message is the first item in the inverted layout and the last item otherwise.
        /// An empty or unbound list returns without scrolling, and errors are only logged.
        /// </summary>
        private void ScrollToEnd(bool delayed = true)
        {
            try
            {
                var lastMessage = AppConfiguration.Config.InvertedMessages
                                    ? messagesList?.ItemsSource?.OfType<Message>().FirstOrDefault()

                                    : messagesList?.ItemsSource?.OfType<Message>().LastOrDefault();
                if (lastMessage == null)
                    return;

                if (delayed)
                    ScrollToItem(lastMessage, ScrollToPosition.MakeVisible);
                else
                    messagesList.ScrollTo(lastMessage, ScrollToPosition.MakeVisible, false);
            }
            catch (Exception ex)
            {
                Messager.LogError("[MESSAGING]", ex, null);
            }

        }

        /// <summary>
        /// Starts a one-shot timer: the callback returns false, so it fires once, 300 ms after this
        /// call. A failed scroll is logged as a warning.
        /// </summary>
        private void ScrollToItem(Message item, ScrollToPosition pos)
        {
            if (item == null)
                return;

            Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
            {
                try
                {
                    messagesList.ScrollTo(item, pos, false);
                }
                catch (Exception ex)
                {
                    Messager.LogWarn("[MESSAGING]", ex, null);
                }

                return false;
            });
        }

        /// <summary>
        /// Without a context the file is kept in _attachment until Initialize runs.
        /// </summary>
        private void SetAttachment(MediaFile file)
        {
            if (Manager == null)
            {
                _attachment = file;
                return;
            }

            Manager.SetAttachment(file);
        }

        /// <summary>
        /// Builds a throwaway Message from the attachment's extension and path and passes it
        /// through the page's cell template selector, so the preview uses the same cell as a chat
        /// message. The box is 100 high for photos and 50 for other files. If the selector is not
        /// found, the box becomes visible but keeps its old content.
        /// </summary>
        private void AttachmentChanged(object sender, PropertyChangedEventArgs e)
        {
            var attachment = Manager?.Attachment?.Value;
            if (attachment == null)
            {
                AttachmentBox.IsVisible = false;

                return;
            }

            AttachmentBox.IsVisible = true;

            if (Resources.TryGetValue("MessageTemplateSelector", out object templ)
                && templ is Views.MessageCellTemplateSelector templateSelector)
            {
                var message = new Message()
                {
                    Date = DateTime.UtcNow,
                    Type = attachment.Extension,
                    DataFile = attachment.FilePath
                };
                message.Previous = message;
                var view = (templateSelector.SelectTemplate(message, null) as DataTemplate)?.CreateContent() as ViewCell;
                if (view != null)
                    view.BindingContext = message;
                if (view?.View != null)
                    view.View.BindingContext = message;
                AttachmentBox.HeightRequest =  (attachment.Type == MediaTypes.Photo) ? 100 : 50;

                AttachmentBox.Content = view?.View;
            }
        }

        /// <summary>
        /// The chosen label is compared with the localized option texts. Back or a dismissed sheet
        /// matches none of them, which gives a null file, and that clears the attachment. Media is
        /// taken or picked on the main thread. Any failure clears the attachment and shows the
        /// error.
        /// </summary>
        private async void AttachFilesCommand_Execute()
        {
            if (Manager == null)
                return;

            Manager.IsSelectingAttachment.Value = true;
            string res = await Messager.ActionSheet(AppResources.TitleAttachFiles, AppResources.ButtonBack, null
                                       , new string[] { AppResources.LabelTakePhoto
                                                            , AppResources.LabelPickPhoto
                                                            , AppResources.LabelTakeVideo
                                                            , AppResources.LabelPickVideo
                                                            , AppResources.LabelAttachDoc});
            string result = res;
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
#pragma warning disable CA1508 // Avoid dead conditional code
                    MediaFile file = (result == AppResources.LabelTakePhoto) ? await MediaHelper.TakePhotoAsync()
                            : (result == AppResources.LabelPickPhoto) ? await MediaHelper.PickPhotoAsync()
                            : (result == AppResources.LabelTakeVideo) ? await MediaHelper.TakeVideoAsync()
                            : (result == AppResources.LabelPickVideo) ? await MediaHelper.PickVideoAsync()
                            : (result == AppResources.LabelAttachDoc) ? await MediaHelper.PickDocumentAsync()
                            : null;
#pragma warning restore CA1508 // Avoid dead conditional code
                    SetAttachment(file);
                }
                catch (Exception ex)
                {
                    SetAttachment(null);
                    Messager.Error(ex);
                }
            });

        }

        /// <summary>
        /// With 50 displayed rows, a row at index 41 or higher appearing clears the counter and the
        /// flag, unless the last row is the load-next button. If ItemsSource is not an
        /// IList&lt;Message&gt;, the index is null and the check fails.
        /// </summary>
        private void MessagesList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var index = (messagesList?.ItemsSource as IList<Message>)?.IndexOf(e?.Item as Message);
            var bufferedIndex = Manager.DisplayedMessages.Count - 10;

            if (index > bufferedIndex && (Manager.DisplayedMessages.LastOrDefault() is LoadNextMessagesButton == false))
            {
                Manager.NumberOfNewMessages.Value = 0;
                IsLastMessageNotVisible.Value = false;
            }
        }

        /// <summary>
        /// With 50 displayed rows, a row at index 29 or lower leaving view sets the flag, unless
        /// the last row is the load-next button.
        /// </summary>
        private void MessagesList_ItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
            var index = (messagesList?.ItemsSource as IList<Message>)?.IndexOf(e?.Item as Message);
            var bufferedIndex = Manager.DisplayedMessages.Count - 20;

            if (index < bufferedIndex && (Manager.DisplayedMessages.LastOrDefault() is LoadNextMessagesButton == false))
            {
                IsLastMessageNotVisible.Value = true;
            }
        }

        private async void LoadPrevMessages_Execute(object sender, EventArgs e)
        {
            // Anchors on the oldest real message; the load and "no more" rows are not messages
            // of the chat.
            await GoToPrevMessages(Manager.DisplayedMessages.Where(m => m.GetType() == typeof(Message)).OrderBy(m => m.Date).FirstOrDefault());
        }

        /// <summary>
        /// Anchors on the newest real message by date, so the view keeps its place while newer
        /// messages are loaded.
        /// </summary>
        private async void LoadNextMessages_Execute(object sender, EventArgs e)
        {
            await GoToNextMessages(Manager.DisplayedMessages.Where(m => m.GetType() == typeof(Message)).OrderBy(m => m.Date).LastOrDefault());
        }
    }
}
