/*
 * Shows the chat list for one server and opens a chat that the user taps, creates or that is
 * requested from outside. Each time the page appears it builds a new messaging provider and
 * ChatsPageContext and starts loading chats. When loading finishes, any pending chat request is
 * handled. A request that arrives while no context exists is parked in the default-chat fields
 * until the next load. Server health events show a status warning and trigger a reload after an
 * earlier loading error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Messaging.Shared;
using Messaging.Shared.Helpers;
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;

using Net.Shared;
using Net.Shared.Helpers;

using Xamarin.Forms;

using ElvaTo.Core.EventArg;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Dependencies;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebServices.GeoServices.Models;

namespace ElvaTo.Messaging.Pages
{
	/// <summary>
	/// Chats page.
	/// </summary>
	public partial class ChatsPage : ContentPage, IExtraDataReceiver, IDisposable
	{
		/// <summary>
		/// Fetched and subscribed in OnAppearing and released in OnDisappearing, so health events
		/// are handled only while the page is visible.
		/// </summary>
		private IServerHealthManager _healthManager;

		/// <summary>
		/// Gets an add chat command.
		/// </summary>
		/// <value>Add chat command.</value>
		public Command AddChatCommand { get; private set; }

		private ChatsPageContext _context;
		private IMessagingProvider _provider;

		private readonly TaldaTec _server;

		/// <summary>
		/// Set by the chat list error handler and cleared when preloading starts; while set, health
		/// updates with a non-empty status leave the error text in place.
		/// </summary>
		private bool _loadingError;
		/// <summary>
		/// When set, a requested chat that is not found is created from this action's parameters;
		/// cleared once creation succeeds.
		/// </summary>
		private GeoActionModel _actionToHandle;

		/// <summary>
		/// A pending chat request, consumed by HandleExtraData after chats load; all three are null
		/// when nothing is pending.
		/// </summary>
		private string _defaultChatId;
		private string _defaultChatName;
		private MessagesPageContext.MessageContext _defaultChatInfo;

		private void SetDefaultChat(string chatId, string chatName, MessagesPageContext.MessageContext info)
		{
			_defaultChatId = chatId;
			_defaultChatName = chatName;
			_defaultChatInfo = info;
		}

		/// <summary>
		/// Needs a non-blank chatName, otherwise nothing is parked. With openMode "1" a missing
		/// chat is also created; for example, chatName "Team" with openMode "1" parks ("Team",
		/// "Team") and keeps the action.
		/// </summary>
		public ChatsPage(GeoActionModel act) : this(act.Source)
		{
			if (!act.ActionParameters.TryGetValue("chatName", out var chatName) || string.IsNullOrWhiteSpace(chatName))
			{
				return;
			}

			if (act.ActionParameters.TryGetValue("openMode", out var openMode) && openMode == "1")
			{
				_actionToHandle = act;
			}
			else
			{
				_actionToHandle = null;
			}
			// Because the id is set, the later lookup compares ChatId against this name and never
			// ChatName.
			SetDefaultChat(chatName, chatName, null);
		}

		public ChatsPage(TaldaTec server)
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				IconImageSource = "chats.png";
			}

			_server = server ?? throw new ArgumentNullException(nameof(server));

			Title = server?.Alias;

			SetDefaultChat(null, null, null);

			AddChatCommand = new Command(AddChatCommand_Execute);

			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (_healthManager == null)
			{
				_healthManager = Kernel.Get<IServerHealthManager>(true);
				_healthManager.StatusChanged += ServerHealthEventArgsStatusChanged;
			}
			(_provider as IDisposable)?.Dispose();
			_provider = new MessagingProvider(_server);
			if (_context != null)
			{
				_context.Dispose();
				_context = null;
			}
			_context = new ChatsPageContext(_server.Id, _server.LifeToken, _provider);

			// Marks the loading error and shows its message, unless the context was already
			// released.
			_context.Chats.ErrorHandler = ex =>
			{
				if (_context?.WarningText == null)
				{
					return;
				}

				_loadingError = true;
				_context.WarningText.Value = Messager.GetMessage(ex);
			};

			_context.Chats.Preloading += () =>
			{
				_loadingError = false;
			};

			// Calling HandleExtraData with no data consumes the parked default chat once the list
			// is ready.
			_context.Chats.Loaded += () =>
			{
				if (_context?.WarningText == null)
				{
					return;
				}

				HandleExtraData().SafeRun();
			};

			// Loading is not awaited; the page binds to the context while chats are still
			// arriving.
			_context.Chats.LoadAsync();

			BindingContext = _context;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			if (_healthManager != null)
			{
				_healthManager.StatusChanged -= ServerHealthEventArgsStatusChanged;
				_healthManager = null;
			}
			// With _context null, later callbacks do nothing and incoming requests are parked
			// instead.
			if (_context != null)
			{
				_context.Dispose();
				_context = null;
				BindingContext = null;
			}
		}

		/// <summary>
		/// Only the provider is released here; the context is disposed in OnDisappearing.
		/// </summary>
		public void Dispose()
		{
			(_provider as IDisposable)?.Dispose();
		}

		private void ServerHealthEventArgsStatusChanged(object sender, ServerHealthEventArgs e)
		{
			try
			{
				// Ignores updates that are not messaging updates for this page's server.
				if (!e.IsMessagingUpdate || _server == null || e.Server.Id != _server.Id ||
				    _context == null)
				{
					return;
				}

				// An empty status after a load error means the server recovered: chats reload and
				// the empty status clears the warning. A non-empty status during an error returns
				// early, keeping the error text.
				if (string.IsNullOrEmpty(e.Status) && _loadingError && !_context.Chats.IsBusy)
				{
					_context.Chats.LoadAsync();
				}
				else if (_loadingError)
				{
					return;
				}

				_context.WarningText.Value = e.Status;
			}
			catch (Exception ex)
			{
				Messager.LogWarn("[MESSAGING]", ex);
			}
		}

		private async void ChatSelected(object sender, ItemTappedEventArgs e)
		{
			await OpenChat(e.Item as Chat);
		}

		private async Task OpenChat(Chat chat, MessagesPageContext.MessageContext context = null)
		{
			// Chats without an id cannot be opened and are skipped.
			if (chat == null || string.IsNullOrEmpty(chat.ChatId))
			{
				return;
			}

			// Clears any parked request so it is not opened again on the next load.
			SetDefaultChat(null, null, null);

			try
			{
				var page = new MessagesPage(_server, chat, _provider);
				page.SetMessageContext(context);
				// Reads _context at close time, so the list that reloads is the current one, and
				// nothing reloads if the page has disappeared.
				page.Closed += (o, args) =>
				{
					var ctx = _context;
					ctx?.Chats.LoadAsync();
				};
				await Navigation.PushAsync(page);
			}
			catch (Exception ex)
			{
				Messager.Error(ex);
			}
		}

		private async void AddChatCommand_Execute()
		{
			try
			{
				// Adding is blocked while chats load or while a warning is shown.
				if (_context?.Chats == null || _context.Chats.IsBusy ||
				    !string.IsNullOrEmpty(_context.WarningText.Value))
				{
					return;
				}

				var page = new CreateChatPage(_server)
				{
					Chats = _context.Chats.Items
				};

				// After saving, the list is refreshed and the new chat opened.
				page.Saved += async (pg, chat) =>
				{
					if (_context == null)
					{
						return;
					}

					await _context.UpdateChats();
					await OpenChat(chat);
				};

				await Navigation.PushAsync(page);
			}
			catch (Exception ex)
			{
				Messager.Error(ex);
			}
		}

		/// <summary>
		/// Data in the form "id|x|json" yields chat id "id" and message context data "json"; the
		/// second part is unused. Without "|", the whole string is the chat id, and null falls back
		/// to the parked request.
		/// </summary>
		public Task HandleExtraData(string data = null)
		{
			if (data != null && data.Contains("|"))
			{
				var parts = data.Split('|');

				if ((parts?.Length ?? 0) > 0)
				{
					var chatId = parts[0];
					var ctxJson = parts.ElementAtOrDefault(2);
					var chatInfo = new MessagesPageContext.MessageContext
					{
						Data = new MutableValue<string>(ctxJson)
					};

					return HandleExtraData(chatId, null, chatInfo);
				}
			}

			return HandleExtraData(data, null, null);
		}

		private async Task HandleExtraData(string chatId, string chatName, MessagesPageContext.MessageContext chatInfo)
		{
			// If both id and name are empty, the parked values are used instead.
			var _chatId = string.IsNullOrEmpty(chatId) && string.IsNullOrEmpty(chatName) ? _defaultChatId : chatId;
			var _chatName = string.IsNullOrEmpty(chatId) && string.IsNullOrEmpty(chatName) ? _defaultChatName : chatName;
			var _chatInfo = string.IsNullOrEmpty(chatId) && string.IsNullOrEmpty(chatName) ? _defaultChatInfo : chatInfo;

			if (string.IsNullOrEmpty(_chatId) && string.IsNullOrEmpty(_chatName))
			{
				return;
			}

			// With no context yet, the request is parked for the next load.
			if (_context == null)
			{
				SetDefaultChat(_chatId, _chatName, _chatInfo);
				return;
			}

			// Cleared before waiting so the parked request is consumed only once.
			SetDefaultChat(null, null, null);

			await _context.Chats.Wait();

			// The page may have disappeared meanwhile; the request is then parked again.
			if (_context == null)
			{
				SetDefaultChat(_chatId, _chatName, _chatInfo);
				return;
			}

			if (string.IsNullOrEmpty(_chatId) && string.IsNullOrEmpty(_chatName))
			{
				return;
			}

			// Matches by id when one is given, otherwise by name, ignoring case under the current
			// culture.
			var chat = !string.IsNullOrEmpty(_chatId) ? _context.Chats.Items.FirstOrDefault(q => string.Equals(q.ChatId, _chatId, StringComparison.CurrentCultureIgnoreCase)) : _context.Chats.Items.FirstOrDefault(q => string.Equals(q.ChatName, _chatName, StringComparison.CurrentCultureIgnoreCase));
			if (chat == null && _actionToHandle != null)
			{
				try
				{
					var newChatName = _actionToHandle.ActionParameters.GetValueOrDefault("chatName");
					var chatDescription = _actionToHandle.ActionParameters.GetValueOrDefault("chatDescription");
					var chatColor = _actionToHandle.ActionParameters.GetValueOrDefault("chatColor");
					var timeOfMessages = _actionToHandle.ActionParameters.GetValueOrDefault("storageTimeOfMessages");
					var usersSource = _actionToHandle.ActionParameters.GetValueOrDefault("chatUsers");
					// chatUsers has the form "user=access;user=access"; entries without "=" or
					// with a blank user are dropped, and a blank or non-numeric access falls back
					// to 1. Without chatUsers the chat is created with its creator alone.
					var users = usersSource?.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(u => u.Split('='))
						.Where(a => a != null && a.Length > 1 && !string.IsNullOrWhiteSpace(a[0]))
						.Select(a =>
						{
							var access = 1;
							return new ChatAccess
							{
								UserId = a[0].TrimOrNull(),
								Access = !string.IsNullOrWhiteSpace(a[1]) && int.TryParse(a[1], out var _access) ? _access : access
							};
						})
						.ToList();

					int timeOfMessagesValue;
					// "30" gives 30, "0" gives null, and a missing or non-numeric value gives
					// Chat.None.
					var timeOfMessage = !string.IsNullOrEmpty(timeOfMessages) && int.TryParse(timeOfMessages, out timeOfMessagesValue) ? (timeOfMessagesValue != 0 ? (int?) timeOfMessagesValue : null) : Chat.None;
					var _chat = await CreateChatPage.CreateChat(_actionToHandle.Source, newChatName, newChatName, chatDescription, chatColor, users, timeOfMessage);
					// Cleared so the same action cannot create a second chat.
					_actionToHandle = null;
					if (_context == null)
					{
						// If the page disappeared during creation, the new chat's id is parked for
						// the next load.
						SetDefaultChat(_chat.ChatId, null, null);
						return;
					}

					chat = _chat;
					// Adds the chat immediately so it shows, then reloads the list from the
					// server.
					_context.Chats.Add(_chat);
					_context.Chats.LoadAsync();
				}
				catch (Exception ex)
				{
					Messager.Error(ex);
				}
			}
			if (chat != null)
			{
				await OpenChat(chat, _chatInfo);
			}
			else
			{
				// Reached when the chat is neither found nor created.
				Messager.Error(AppResources.ExceptionSomeoneRemovedYou);
			}
		}
	}
}
