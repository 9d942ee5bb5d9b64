/*
 * Lets the current user create a chat on the server given to the page: they pick a name, a
 * description, members with access levels and how long messages are kept. The name and description
 * fields are linked so the description follows the name until the user edits it.
 * SaveCommand_Execute checks the input, maps the picker choice to a storage value and hands
 * everything to the static CreateChat. CreateChat makes sure the creator is an admin member and
 * sends the chat through a MessagingWebClient. A _saving flag, checked by the save command's
 * CanExecute, stops a second save from starting while one is running.
 */
using Newtonsoft.Json;
using ElvaTo.Core.Converters;
using ElvaTo.Messaging.WebClients;
using Messaging.Shared;
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;
using Net.Shared;
using Net.Shared.Converter;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Exceptions;
using ElvaTo.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Models;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.Messaging.Pages
{
    public partial class CreateChatPage : ContentPage, IDisposable
    {
        #region Fields

        /// <summary>
        /// Set once the user edits the description; after that, changes to the name no longer
        /// overwrite the description.
        /// </summary>
        private bool _descriptionChanged;
        /// <summary>
        /// True while a save is in progress; it drives SaveCommand's CanExecute and is reset in the
        /// save's finally block.
        /// </summary>
        private bool _saving;
        private readonly TaldaTec _server;
        private readonly IMessagingDataProvider _webClient;

        #endregion

        #region Events

        /// <summary>
        /// Raised with the created chat only after the page has been popped.
        /// </summary>
        public EventHandler<Chat> Saved;

        #endregion

        #region ViewEvents

        public Command SaveCommand { get; private set; }

        public Command CancelCommand { get; private set; }

        public ValueProperty<string> ChatDescription { get; private set; }

        public ValueProperty<string> ChatName { get; private set; }

        public UsersViewContext UsersViewContext { get; private set; }

        #endregion

        /// <summary>
        /// Existing chats that the new name is checked against; the caller must set this before
        /// saving.
        /// </summary>
        public IList<Chat> Chats { get; set; }

        #region Constructors

        public CreateChatPage(TaldaTec server)
        {
            _server = server;

            _webClient = new MessagingWebClient(server.Authenticator, server.RegistryService);

            CancelCommand = new Command(CancelCommand_Execute);
            SaveCommand = new Command(SaveCommand_Execute, () => !_saving);
            ChatName = new ValueProperty<string>();
            // Copies each new name into the description until the user types their own, so by
            // default the description equals the name. This depends on SilentSet not raising
            // ChatDescription's PropertyChanged; if it did, the first name change would set
            // _descriptionChanged and stop the copying.
            ChatName.PropertyChanged += (a, b) =>
            {
                if (!_descriptionChanged)
                {
                    ChatDescription.SilentSet(ChatName.Value);
                }
            };

            ChatDescription = new ValueProperty<string>();
            ChatDescription.PropertyChanged += (a, b) =>
            {
                _descriptionChanged = true;
            };

            UsersViewContext = new UsersViewContext(_webClient);
            // Member loading is started without being awaited, so the page can open before the
            // user list is filled.
            UsersViewContext.Initialize(_server.Id, _server.Username, null).SafeRun();

            InitializeComponent();

            // The order of these items must match the index checks in SaveCommand_Execute: index 1
            // gives one hour, index 9 gives unlimited, and so on.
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

            // The default selection is "none", which SaveCommand_Execute maps to Chat.None.
            storageTimePicker.SelectedIndex = 0;
        }

        #endregion

        #region Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        async void SaveCommand_Execute()
        {
            try
            {
                // UsersViewContext is null after Dispose, so a save that arrives after disposal
                // does nothing.
                if (UsersViewContext == null)
                {
                    return;
                }

                if (_saving)
                {
                    return;
                }

                // Disabling the command before any await keeps repeated taps from starting
                // parallel saves.
                _saving = true;
                SaveCommand.ChangeCanExecute();

                // Failed checks throw; the catch below shows the message and the page stays open.
                if (string.IsNullOrWhiteSpace(ChatName.Value))
                {
                    throw new Exception(Misc.TryFormat(AppResources.ExceptionNotNull, AppResources.TitleChatName));
                }

                if (string.IsNullOrWhiteSpace(ChatDescription.Value))
                {
                    throw new Exception(Misc.TryFormat(AppResources.ExceptionNotNull, AppResources.TitleChatDescription));
                }

                string name = ChatName.Value.Trim();

                // The name is trimmed and compared case-sensitively with the current culture, so
                // "Team" and "team" count as different chats.
                if (Chats.Any(q => string.Equals(q.ChatName, name, StringComparison.CurrentCulture)))
                {
                    throw new Exception(Misc.TryFormat(AppResources.ExceptionMessageChatAlreadyExists, name));
                }

                // Each selected user becomes a ChatAccess keyed by UserName, with the selected
                // access level stored as an int.
                List<ChatAccess> access = UsersViewContext?.SelectedUsers.Select(u => new ChatAccess()
                {
                    UserId = u.UserName,
                    Access = (int)u.SelectedAccess.Value,
                }).ToList();

                // Index 9 gives null, meaning unlimited storage. Index 0, and any other index such
                // as -1 when nothing is selected, falls through to Chat.None.
                int? storage;
                if (storageTimePicker.SelectedIndex == 1) storage = Chat.OneHour;
                else if (storageTimePicker.SelectedIndex == 2) storage = Chat.OneDay;
                else if (storageTimePicker.SelectedIndex == 3) storage = Chat.FiveDays;
                else if (storageTimePicker.SelectedIndex == 4) storage = Chat.TwoWeeks;
                else if (storageTimePicker.SelectedIndex == 5) storage = Chat.OneMonth;
                else if (storageTimePicker.SelectedIndex == 6) storage = Chat.ThreeMonths;
                else if (storageTimePicker.SelectedIndex == 7) storage = Chat.SixMonths;
                else if (storageTimePicker.SelectedIndex == 8) storage = Chat.OneYear;
                else if (storageTimePicker.SelectedIndex == 9) storage = null;
                else storage = Chat.None;

                Chat chat = await CreateChat(_server, null, name, ChatDescription.Value, null, access, storage);

                // The page is popped before Saved fires, so handlers run after this page has left
                // the navigation stack.
                await Navigation.PopAsync();

                Saved?.Invoke(this, chat);
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
            finally
            {
                _saving = false;
                SaveCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Can be used without the page. A null chatId leaves the id for the server to assign. A
        /// blank description falls back to the trimmed name. A blank colour is derived from the
        /// lowercased description. Only a null server or a blank name are rejected here.
        /// </summary>
        public static async Task<Chat> CreateChat(TaldaTec server, string chatId, string chatName, string chatDescription = null, string chatColorHex = null, List<ChatAccess> users = null, int? storageTimeOfMessages = 3, MessagingWebClient webClient = null)
        {
            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }

            if (string.IsNullOrWhiteSpace(chatName))
            {
                throw new Exception(Misc.TryFormat(AppResources.ExceptionNotNull, AppResources.TitleChatName));
            }

            string id = chatId?.Trim();
            string name = chatName.Trim();
            string description = !string.IsNullOrWhiteSpace(chatDescription) ? chatDescription.Trim() : name;

            users = users ?? new List<ChatAccess>();
            // Every supplied member gets this chat's id and the current UTC time as its creation
            // date.
            foreach (ChatAccess user in users)
            {
                user.ChatId = id;
                user.CreationDate = DateTime.UtcNow;
            }

            chatColorHex = !string.IsNullOrWhiteSpace(chatColorHex) ? chatColorHex : ColorConverter.Convert(UserColorConverter.FindColor(description.ToLower()));

            Chat chat = new Chat
            {
                ChatId = id,
                ChatName = name,
                ServerId = server.Id,
                ChatAccess = users,
                Description = description,
                ColorString = chatColorHex,
                UserAccessLevel = (int)PermissionLevels.Admin,
                StorageTimeOfMessages = storageTimeOfMessages,
            };

            // The creator is found by Username, ignoring case. Example: with no users passed in
            // and Username "anna", the list ends up with a single admin entry for "anna".
            ChatAccess chatAccess = chat.ChatAccess.FirstOrDefault(q => string.Equals(q.UserId, server.Username, StringComparison.CurrentCultureIgnoreCase));

            if (chatAccess == null)
            {
                chat.ChatAccess.Add(new ChatAccess
                {
                    ChatId = id,
                    UserId = server.Username,
                    Access = (int)PermissionLevels.Admin,
                });
            }
            else if (!chat.ChatAccess.Any(q => q.Access == (int)PermissionLevels.Admin))
            {
                chatAccess.Access = (int)PermissionLevels.Admin;
            }

            if (chat.ChatAccess.Count < 1)
            {
                throw new Exception(AppResources.ExceptionMessageChatWithoutUsers);
            }

            try
            {
                webClient = webClient ?? new MessagingWebClient(server.Authenticator, server.RegistryService);
                // The locally built chat is returned, not the server's copy; only a missing ChatId
                // is taken from the server result, and it stays null if the result is null.
                Chat result = await webClient.CreateChat(chat, server.LifeToken);
                if (string.IsNullOrEmpty(chat.ChatId))
                {
                    chat.ChatId = result?.ChatId;
                }

                return chat;
            }
            catch (BrareTec)
            {
                // A BrareTec thrown by the web call is turned into a general Exception with a
                // localized message; other exceptions pass through unchanged.
                throw new Exception(AppResources.ExceptionSomeoneRemovedYou);
            }
        }

        /// <summary>
        /// Errors while closing the page are shown to the user instead of being left to the async
        /// void method.
        /// </summary>
        async void CancelCommand_Execute()
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
        }

        /// <summary>
        /// Disposing more than once is harmless because the context is nulled. Raising
        /// PropertyChanged lets bindings drop the disposed context.
        /// </summary>
        public void Dispose()
        {
            if (UsersViewContext != null)
            {
                UsersViewContext.Dispose();
                UsersViewContext = null;
                OnPropertyChanged(nameof(UsersViewContext));
            }
        }

        #endregion
    }
}
