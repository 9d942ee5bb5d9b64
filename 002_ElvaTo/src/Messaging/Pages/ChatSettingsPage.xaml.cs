/*
 * A tabbed settings page that lets the current user edit a chat's description, color, message
 * retention period and member access, and also quit or clear the chat. The constructor copies the
 * chat's values into bindable properties and computes permission flags from the current user's
 * access level. OnAppearing builds a users context and loads users in the background;
 * OnDisappearing disposes it. Saving writes the edits into the chat object, enforces the access
 * rules on member changes, sends the chat through the web client, and puts description, color and
 * access back if anything throws. Save, cancel and quit all finish through OnClosed, which pops
 * the page and then raises Closed.
 */
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;
using Net.Shared;
using Net.Shared.Converter;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.CustomControls;
using ElvaTo.Messaging.WebClients;
using ElvaTo.Models;
using ElvaTo.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.Messaging.Pages
{
    public partial class ChatSettingsPage : TabbedPage
    {
        /// <summary>
        /// Guards against overlapping saves. It is read by SaveCommand's can-execute delegate and
        /// reset in the finally block of SaveCommand_Execute.
        /// </summary>
        bool _saving = false;
        /// <summary>
        /// Written by the background load task and read on save, so it is volatile. It is true only
        /// once loading has finished with a non-empty list. Until then save skips member changes,
        /// so an empty selection from an unfinished load is not read as removing every member.
        /// </summary>
        volatile bool _usersLoaded = false;
        readonly Chat _chat;
        readonly TaldaTec _server;
        readonly IMessagingDataProvider _webClient;

        public Command SaveCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command QuitChatCommand { get; private set; }
        public Command ClearChatCommand { get; private set; }

        public UsersViewContext UsersViewContext { get; private set; }

        public ValueProperty<string> ChatName { get; private set; }
        public ValueProperty<string> ChatDescription { get; private set; }
        public ValueProperty<Color> ChatColor { get; private set; }

        public Cached<bool> CanModify { get; private set; }
        public Cached<bool> CanModifyUsers { get; private set; }

        public Cached<bool> CanClearChat { get; private set; }

        public event EventHandler Closed;

        public ChatSettingsPage(Chat chat, TaldaTec server)
        {
            _server = server;
            _chat = chat;
            // One web client serves both the users context and every server call this page makes.
            _webClient = new MessagingWebClient(server.Authenticator, server.RegistryService);

            this.CancelCommand = new Command(this.CancelCommand_Execute);
            // Save is disabled while _saving is true; ChangeCanExecute in the save's finally block
            // makes the command check this again.
            this.SaveCommand = new Command(this.SaveCommand_Execute, () => !_saving);
            this.QuitChatCommand = new Command(this.QuitChatCommand_Execute);
            this.ClearChatCommand = new Command(this.ClearChatCommand_Excecute);

            // Each permission level gates one area. Owner gates clearing, Modify gates
            // description, color and retention, and ManageUsers gates membership edits. All are
            // checked against the current user name.
            this.CanClearChat = new Cached<bool>(() => chat.HasAccess(_server.Username, PermissionLevels.Owner));
            this.CanModify = new Cached<bool>(() => chat.HasAccess(_server.Username, PermissionLevels.Modify));
            this.CanModifyUsers = new Cached<bool>(() => chat.HasAccess(_server.Username, PermissionLevels.ManageUsers));
            // Edits land in these properties rather than in the chat itself, so cancelling leaves
            // the chat unchanged.
            this.ChatName = new ValueProperty<string>(chat.ChatName);
            this.ChatDescription = new ValueProperty<string>(chat.Description);
            this.ChatColor = new ValueProperty<Color>(ColorConverter.Convert(chat.ColorString));

            // Must run before storageTimePicker and usersBox are touched, since those controls are
            // created from the XAML.
            InitializeComponent();          // XAML

            // Item order defines the index-to-retention mapping used both by the selection below
            // and by SaveCommand_Execute.
            storageTimePicker.Items.Add(AppResources.EnumStoragePeriodNone);
            storageTimePicker.Items.Add(AppResources.EnumStoragePeriodOneHour);
            storageTimePicker.Items.Add(AppResources.EnumStoragePeriodOneDay);
            storageTimePicker.Items.Add(AppResources.EnumStoragePeriodFiveDays);
            storageTimePicker.Items.Add(AppResources.EnumStoragePeriodTwoWeeks);
            storageTimePicker.Items.Add(AppResources.EnumStoragePeriodOneMonth);
            storageTimePicker.Items.Add(AppResources.EnumStoragePeriodThreeMonths);
            storageTimePicker.Items.Add(AppResources.EnumStoragePeriodSixMonths);
            storageTimePicker.Items.Add(AppResources.EnumStoragePeriodOneYear);
            storageTimePicker.Items.Add(AppResources.EnumStoragePeriodUnlimited);
            // Maps the stored retention to a picker index, with null meaning unlimited (9). For
            // example, Chat.TwoWeeks selects 4. A value matching no constant falls back to index
            // 2, the one-day item.
            storageTimePicker.SelectedIndex = chat.StorageTimeOfMessages == Chat.None ? 0
                                            : chat.StorageTimeOfMessages == Chat.OneHour ? 1
                                            : chat.StorageTimeOfMessages == Chat.OneDay ? 2
                                            : chat.StorageTimeOfMessages == Chat.FiveDays ? 3
                                            : chat.StorageTimeOfMessages == Chat.TwoWeeks ? 4
                                            : chat.StorageTimeOfMessages == Chat.OneMonth ? 5
                                            : chat.StorageTimeOfMessages == Chat.ThreeMonths ? 6
                                            : chat.StorageTimeOfMessages == Chat.SixMonths ? 7
                                            : chat.StorageTimeOfMessages == Chat.OneYear ? 8
                                            : chat.StorageTimeOfMessages == null ? 9 // null for no Limit
                                            : 2;

            // Also checked on save: without ManageAccess, removing owners, changing existing
            // levels, and inviting at any level other than Write are all rejected.
            usersBox.AllowManageAccess = chat.HasAccess(_server.Username, PermissionLevels.ManageAccess);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_chat == null)
                return;

            // A fresh context is created each time because OnDisappearing disposes the old one.
            // The flag is cleared so save ignores member data until this reload finishes.
            _usersLoaded = false;
            UsersViewContext = new UsersViewContext(_webClient);
            OnPropertyChanged(nameof(UsersViewContext));

            // Users load off the UI thread so the page shows at once.
            Task.Run(async () =>
            {
                if (_server == null || UsersViewContext == null)
                    return;

                // The null-conditionals matter because OnDisappearing can set the context to null
                // while this await is pending. After loading, the users that already hold an entry
                // in ChatAccess are selected.
                await UsersViewContext.Initialize(_server.Id, _server.Username, null);
                UsersViewContext?.SelectUsers(_chat?.ChatAccess);
                // For example, a finished load that returned three users gives true, while a load
                // that is still busy or returned nothing gives false.
                _usersLoaded = UsersViewContext?.Users?.IsBusy == false && UsersViewContext.Users.Items.Count > 0;
            }).SilentRun();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Released on leaving the page, so each appearance starts with a new context.
            if (UsersViewContext != null)
            {
                UsersViewContext.Dispose();
                UsersViewContext = null;
                OnPropertyChanged(nameof(UsersViewContext));
            }
        }

        async void QuitChatCommand_Execute()
        {
            try
            {
                // Quitting is refused when other members exist but none of them besides the
                // current user is an Owner. A chat with the current user as Owner plus one Write
                // member throws, while a chat with only the current user can be quit.
                if (_chat.ChatAccess.Count > 1 && !_chat.ChatAccess.Any(q => !string.Equals(q.UserId, _server.Username, StringComparison.CurrentCultureIgnoreCase) && q.Access == (int)PermissionLevels.Owner))
                    throw new ArgumentException("Chat must have at least one owner");

                if (await Messager.Question(AppResources.QuestionQuitChat, _chat.Description))
                {
                    await _webClient.QuitChat(_chat, _server.LifeToken);

                    // Marked only after the server call succeeds, so the chat object reflects the
                    // quit by the time Closed fires.
                    _chat.Deleted = true;

                    await OnClosed();
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        async void SaveCommand_Execute()
        {
            if (UsersViewContext == null || _saving)
                return;

            _saving = true;

            // Snapshot taken before any change. The access entries are cloned one by one because
            // the loop below edits Access on existing entries in place.
            string oldDescription = _chat.Description;
            string oldColor = _chat.ColorString;
            List<ChatAccess> oldAccess = _chat.ChatAccess.Select(q => q.Clone()).ToList();
            
            try
            {
                // The inner catch restores the chat and reports the error. The outer catch covers
                // failures during that restore or report, and finally always frees the save.
                try
                {
                    bool changed = false;

                    // An empty description stops the save before anything changes, even for users
                    // without Modify rights.
                    if (String.IsNullOrWhiteSpace(ChatDescription.Value))
                        throw new Exception(Misc.TryFormat(AppResources.ExceptionNotNull, AppResources.TitleChatDescription));

                    if (CanModify.Value)
                    {
                        _chat.Description = ChatDescription.Value.Trim();
                        _chat.ColorString = ColorConverter.Convert(ChatColor.Value);

                        // Mirrors the constructor's mapping. An index of -1 (nothing selected)
                        // leaves the retention as it was.
                        if (storageTimePicker.SelectedIndex == 0)
                            _chat.StorageTimeOfMessages = Chat.None;
                        if (storageTimePicker.SelectedIndex == 1)
                            _chat.StorageTimeOfMessages = Chat.OneHour;
                        if (storageTimePicker.SelectedIndex == 2)
                            _chat.StorageTimeOfMessages = Chat.OneDay;
                        if (storageTimePicker.SelectedIndex == 3)
                            _chat.StorageTimeOfMessages = Chat.FiveDays;
                        if (storageTimePicker.SelectedIndex == 4)
                            _chat.StorageTimeOfMessages = Chat.TwoWeeks;
                        if (storageTimePicker.SelectedIndex == 5)
                            _chat.StorageTimeOfMessages = Chat.OneMonth;
                        if (storageTimePicker.SelectedIndex == 6)
                            _chat.StorageTimeOfMessages = Chat.ThreeMonths;
                        if (storageTimePicker.SelectedIndex == 7)
                            _chat.StorageTimeOfMessages = Chat.SixMonths;
                        if (storageTimePicker.SelectedIndex == 8)
                            _chat.StorageTimeOfMessages = Chat.OneYear;
                        if (storageTimePicker.SelectedIndex == 9)
                            _chat.StorageTimeOfMessages = null;

                        // Set whenever the user holds Modify rights, even if no value differs.
                        changed = true;

                    }

                    if (CanModifyUsers.Value && _usersLoaded)
                    {
                        // Iterates a copy because entries are removed from ChatAccess inside the
                        // loop. The current user's own entry is skipped, so they never remove or
                        // change themselves here.
                        foreach (ChatAccess access in _chat.ChatAccess.ToList())
                        {
                            if (!String.Equals(_server.Username, access.UserId, StringComparison.CurrentCultureIgnoreCase))
                            {
                                User user = UsersViewContext?.SelectedUsers?.FirstOrDefault(q => String.Equals(q.UserName, access.UserId, StringComparison.CurrentCultureIgnoreCase));
                                if (user == null)
                                {
                                    changed = true;

                                    // Without ManageAccess, removing an Owner aborts the whole
                                    // save and triggers the rollback.
                                    if (access.Access == (int)PermissionLevels.Owner && !usersBox.AllowManageAccess)
                                        throw new Exception("You are not allowed to remove chat owners");

                                    _chat.ChatAccess.Remove(access);
                                }
                                else
                                {
                                    // Marked as changed for every matched entry, even when the
                                    // level is the same. Without ManageAccess, only an unchanged
                                    // level passes.
                                    changed = true;

                                    if (access.Access != (int)user.SelectedAccess.Value && !usersBox.AllowManageAccess)
                                        throw new Exception("You are not allowed to modify access levels");

                                    access.Access = (int)user.SelectedAccess.Value;
                                }
                            }
                        }

                        // Second pass: each selected user with no entry yet is added with the
                        // level chosen in the users box.
                        foreach (User user in UsersViewContext?.SelectedUsers)
                        {
                            if (!_chat.ChatAccess.Any(q => String.Equals(q.UserId, user.UserName, StringComparison.CurrentCultureIgnoreCase)))
                            {
                                changed = true;

                                // Without ManageAccess, a new member must be invited at Write
                                // level; any other level aborts the save.
                                if (user.SelectedAccess.Value != PermissionLevels.Write && !usersBox.AllowManageAccess)
                                    throw new Exception("You are only allowed to invite Guest users");

                                _chat.ChatAccess.Add(new ChatAccess
                                {
                                    ChatId = _chat.ChatId,
                                    UserId = user.UserName,
                                    Access = (int)user.SelectedAccess.Value,
                                    CreationDate = DateTime.UtcNow
                                });
                            }
                        }
                    }

                    // The server is called only if something was marked changed, but the page
                    // closes either way.
                    if (changed)
                        await _webClient.ModifyChat(_chat, _server.LifeToken);

                    await OnClosed();
                }
                catch (Exception ex)
                {
                    // Description, color and access are put back, and the page stays open showing
                    // the error.
                    _chat.ChatAccess = oldAccess;
                    _chat.Description = oldDescription;
                    _chat.ColorString = oldColor;

                    Messager.Error(ex);
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
            finally
            {
                _saving = false;
                this.SaveCommand.ChangeCanExecute();
            }
        }

        async void CancelCommand_Execute()
        {
            try
            {
                await OnClosed();
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        /// <summary>
        /// Navigation finishes before Closed is raised, so subscribers run once the page is already
        /// off the stack.
        /// </summary>
        async Task OnClosed()
        {
            await Navigation.PopAsync(true);

            Closed?.Invoke(this, EventArgs.Empty);
        }

        async void ClearChatCommand_Excecute()
        {
            try
            {
                if (await Messager.Question(AppResources.QuestionClearChat, _chat.Description))
                {
                    await _webClient.ClearChat(_chat, _server.LifeToken);
                    // The chat is cleared on the server first, then in the local messaging storage
                    // resolved through Kernel. If the server call fails, local messages stay.
                    await Kernel.Get<IMessagingStorage>(true).ClearChat(_server.Id, _chat.ChatId, _server.LifeToken);
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }
    }
}
