/*
 * Shows one chat: a message list frame, plus a content frame whose view MessagingUIFactory picks
 * from the state of a MessagesPageContext. The constructor pushes the current user and device id
 * into static converter properties and adds the settings button; the Manager context is only
 * created by Init on the first OnAppearing, and Cleanup tears it down along with the provider
 * subscription. Manager.UpdateUI drives UpdateLayout on the main thread, which swaps, refreshes or
 * clears the content view. Provider ChatsUpdated reloads the chat and refreshes title, permissions
 * and colour, or quits if the chat is gone. Quit and the back button both end in OnClosed, which
 * raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.Messaging.Views.UI;
using ElvaTo.ApplicationMenu;
using ElvaTo.Models;
using ElvaTo.Core;
using ElvaTo.Garlatia;
using Messaging.Shared.Models;
using Messaging.Shared.Interfaces;
using Messaging.Shared.ViewModels;
using Messaging.Shared.Helpers;
using Net.Shared.Helpers;
using static ElvaTo.Core.Converters.Converter;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Helpers;
using ElvaTo.Resources;
using Plugin.DeviceInfo;

namespace ElvaTo.Messaging.Pages
{
	public partial class MessagesPage : KeyboardPage, IRootPage, IDisposable
	{
		/// <summary>
		/// Raised by OnClosed after Cleanup has run, whether the page was left through Quit or
		/// through the back button.
		/// </summary>
		public event EventHandler Closed;
		private ToolbarItem settingsItem;
		private ToolbarItem chatFilteringToolBarItem;

		/// <summary>
		/// Set once Quit has popped the page, so a second Quit or the chat-removed path in
		/// ProviderOnChatsUpdated does nothing.
		/// </summary>
		private bool _closed;
		private readonly ElvaTo.Models.TaldaTec _server;
		private readonly IMessagingProvider _provider;
		private ImageCacheManager _cacheManager;

		/// <summary>
		/// Shared by the constructor and ProviderOnChatsUpdated so the empty-chat toast appears at
		/// most once per page instance.
		/// </summary>
		private bool _isWarnedEmpty;

		/// <summary>
		/// Held until Init has created Manager, then passed to AutoResponseCommand once and
		/// cleared.
		/// </summary>
		private MessagesPageContext.MessageContext _context;

		public Chat Chat { get; private set; }

		public MessagesPageContext Manager { get; private set; }

		private static volatile int Process;

		public MessagesPage(ElvaTo.Models.TaldaTec server, Chat chat, IMessagingProvider provider)
		{
			// On a deleted chat the constructor returns before InitializeComponent, so
			// MessagingListFrame stays null and OnAppearing skips Init entirely.
			if (chat.Deleted)
				return;
			if (chat == null)
				throw new ArgumentNullException(nameof(chat));
			if (provider == null)
				throw new ArgumentNullException(nameof(provider));

			Title = chat.DisplayName;

			_server = server;
			_provider = provider;
			_cacheManager = new ImageCacheManager();

			// The converter properties are static, so they hold the user and device of the most
			// recently constructed page.
			string currentDeviceId = CurrentDeviceID;
			UserColorConverter.CurrentUser = _server.Username;
			UserColorConverter.CurrentDeviceID = currentDeviceId;
			MessageLayoutConverter.CurrentUser = _server.Username;
			MessageLayoutConverter.CurrentDeviceID = currentDeviceId;
			MessageSenderGridColumnConverter.CurrentUser = _server.Username;
			MessageSenderGridColumnConverter.CurrentDeviceID = currentDeviceId;

			Chat = chat;

			// Keyboard changes are forwarded into Manager; before Init has run, Manager is null
			// and they are dropped.
			IsKeyboardOpened.PropertyChanged += (a, b) =>
			{
				if (Manager == null)
					return;

				Manager.IsKeyboardOpened.Value = this.IsKeyboardOpened.Value;
			};

			this.InitializeComponent();

			// Needs Chat and _server, which are assigned above, to decide whether the settings
			// button is shown.
			this.InitConfigureButton();

			if(chat.ChatAccess.Count == 0 && !_isWarnedEmpty)
            {
				Messager.Toast(AppResources.LabelEmptyChat);
				_isWarnedEmpty = true;
			}
		}

#pragma warning disable VSTHRD200 // Add "Async" suffix to names of methods that return an awaitable type
		/// <summary>
		/// Cleanup runs first so a repeated Init never leaves doubled event handlers or a stale
		/// Manager. If anything throws, the error is shown and Cleanup sets Manager back to null,
		/// so the next OnAppearing tries Init again.
		/// </summary>
		private async Task Init()
		{
			try
			{
				Cleanup();

				_provider.ChatsUpdated += ProviderOnChatsUpdated;

				Manager = new MessagesPageContext(_provider, Chat.ChatId, _server.Id, _server.LifeToken, _server.Username, CurrentDeviceID)
				{
					InvertedMessage = AppConfiguration.Config.InvertedMessages
				};
				Manager.IsFilterApplied.PropertyChanged += Manager_IsFilterApplied_Changed;
				Manager.UpdateUI += Manager_UpdateUI;

				// The list frame and the binding context get the new Manager before the filtering
				// button, which reads Manager state, is set up.
				MessagingListFrame.Initialize(Manager, Chat);
				this.OnPropertyChanged(nameof(Manager));
				this.BindingContext = Manager;

				InitFilteringButton();

				// Applies a context passed to SetMessageContext before this Init; one set after
				// Manager exists waits for the next Init.
				if (_context != null)
				{
					Manager.AutoResponseCommand.Execute(_context);
					_context = null;
				}
			}
			catch (Exception)
			{
				await Messager.ErrorAsync("Messages service is not available");

				Cleanup();
			}
		}
#pragma warning restore VSTHRD200 // Add "Async" suffix to names of methods that return an awaitable type

		/// <summary>
		/// Falls back to a text made of idiom and platform, e.g. "Phone - Android", when the
		/// device-info plugin is not supported.
		/// </summary>
		private string CurrentDeviceID
        {
            get
            {
				if (!CrossDeviceInfo.IsSupported)
					return $"{Device.Idiom} - {Device.RuntimePlatform}";
				return CrossDeviceInfo.Current.Id;
			}
        }

		INavigation IRootPage.Navigation
		{
			get
			{
				return base.Navigation;
			}
		}

		public void SetMessageContext(MessagesPageContext.MessageContext context)
		{
			this._context = context;
		}

		#region Manager

		private void Manager_IsFilterApplied_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			this.UpdateToolBarItems();
		}

		/// <summary>
		/// UpdateUI may fire off the main thread, so the layout work is posted to it; any exception
		/// is swallowed inside the async lambda so it cannot escape as an unhandled error.
		/// </summary>
		private void Manager_UpdateUI(object sender, EventArgs e)
		{
			int refreshTicks = ++Process;
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					await this.UpdateLayout();
				}
				catch
				{
				}
			});
		}

		#endregion Manager

		#region UI

		/// <summary>
		/// In list mode no content view is used. Otherwise the factory either returns the current
		/// view (refreshed in place), a new view (old one faded out and disposed, new one added
		/// transparent, refreshed, then faded in over 100 ms), or null (frame cleared).
		/// </summary>
		private async Task UpdateLayout()
		{
			if (Manager == null)
				return;

			View newView = Manager.DisplayMessagesList.Value ? null : MessagingUIFactory.TryUpdateView(this.MessagingUIFrame.Content, _cacheManager, Manager, _server, MessagingListFrame.ChatColor);

			if (newView != null)
			{
				if (this.MessagingUIFrame.Content == newView)
				{
					if (newView is IMessagingUIView messagingView)
						await messagingView.RefreshAsync();
				}
				else
				{
                    await ClearMessagingUIFrameAsync();

					// Starts transparent so the view only becomes visible after its RefreshAsync
					// has completed.
					newView.Opacity = 0.0;
					this.MessagingUIFrame.Content = newView;

					if (newView is IMessagingUIView messagingView)
						await messagingView.RefreshAsync();

					await newView.FadeTo(1.0, 100);
				}
			}
			else
			{
                await ClearMessagingUIFrameAsync();
			}

			// The filtering button depends on DisplayMessagesList, so it is rechecked after every
			// layout change.
			this.InitFilteringButton();
		}

        /// <summary>
        /// Fades the current view out, disposes it, and clears the frame.
        /// </summary>
        private async Task ClearMessagingUIFrameAsync()
        {
            var currentView = MessagingUIFrame.Content;
            if (currentView != null)
                await currentView.FadeTo(0.0, 100);
            (currentView as IDisposable)?.Dispose();
            // The awaited fade yields control; if another UpdateLayout has put a new view in
            // meanwhile, that view is left in place.
            if (MessagingUIFrame.Content == currentView)
                MessagingUIFrame.Content = null;
        }

        private void InitFilteringButton()
		{
			// No filtering button is added or removed while the manager shows warning text.
			if (_server == null || Manager == null || !string.IsNullOrEmpty(Manager.WarningText.Value))
				return;

			// The filter button exists only in list mode; switching to a factory view removes it,
			// and the null check prevents adding it twice.
			if (Manager.DisplayMessagesList.Value)
			{
				if (chatFilteringToolBarItem != null)
					return;

				chatFilteringToolBarItem = new ToolbarItem
				{
					IconImageSource = "settingsWhite.png",
					Text = AppResources.ButtonChatSettings,
					Order = ToolbarItemOrder.Primary,
					Priority = 1
				};

				chatFilteringToolBarItem.Clicked += this.ChatFilteringCommand_Execute;

				this.ToolbarItems.Add(chatFilteringToolBarItem);
			}
			else if (chatFilteringToolBarItem != null)
			{
				this.ToolbarItems.Remove(chatFilteringToolBarItem);
				chatFilteringToolBarItem = null;
			}
		}
        #endregion UI

        /// <summary>
        /// Shows the settings button when the user has any of Modify, ManageUsers or ManageAccess,
        /// removes it otherwise; it is called again after settings close and after chat updates so
        /// the button follows permission changes.
        /// </summary>
        private void InitConfigureButton()
		{
			if (this.Chat == null || this._server == null)
				return;

			if (this.Chat.HasAccess(this._server.Username, PermissionLevels.Modify) || this.Chat.HasAccess(this._server.Username, PermissionLevels.ManageUsers) || this.Chat.HasAccess(this._server.Username, PermissionLevels.ManageAccess))
			{
				if (this.settingsItem != null)
					return;

				this.settingsItem = new ToolbarItem
				{
					IconImageSource = "settingsWhite.png",
					Text = AppResources.ButtonChatSettings,
					Order = ToolbarItemOrder.Primary,
					Priority = 1
				};

				this.settingsItem.Clicked += this.ChatSettingsCommand_Execute;

				this.ToolbarItems.Add(settingsItem);
			}
			else
			{
				if (this.settingsItem == null)
					return;

				this.ToolbarItems.Remove(this.settingsItem);
				this.settingsItem = null;
			}
		}

		private void UpdateToolBarItems()
		{
			// The icon switches to the "on" image only when a user filter exists and has filtering
			// enabled.
			if (chatFilteringToolBarItem != null)
				chatFilteringToolBarItem.IconImageSource = Manager.UserFilter != null && Manager.UserFilter.HasFilteringEnabled ? "filtering_on.png" : "filtering.png";
		}

		private void SetToolBarColor()
		{
			// Only acts when the main page is a MenuPageMultiservers whose Detail is a
			// NavigationPage; otherwise the bar keeps its colours.
			var mainPage = Application.Current.MainPage as MenuPageMultiservers;
			var navPage = mainPage?.Detail as NavigationPage;
			if (navPage != null)
			{
				navPage.BarBackgroundColor = this.MessagingListFrame.ChatColor.Value;
				navPage.BarTextColor = Color.White;
			}
		}

		private void UnsetToolBarColor()
		{
			var mainPage = Application.Current.MainPage as MenuPageMultiservers;
			var navPage = mainPage?.Detail as NavigationPage;
			if (navPage != null)
			{
				// ClearValue returns the bar colours to their defaults instead of setting fixed
				// ones.
				navPage.ClearValue(NavigationPage.BarBackgroundColorProperty);
				navPage.ClearValue(NavigationPage.BarTextColorProperty);
			}
		}

		#region Page Events

		/// <summary>
		/// Notifications for this chat are disabled and cleared while the page is shown;
		/// OnDisappearing enables them again.
		/// </summary>
		protected override async void OnAppearing()
		{
			if (this.MessagingListFrame == null)
			{
				base.OnAppearing();
				return;
			}

			// Manager is null on first appearance and after a failed Init, so both cases run Init
			// here.
			if (this.Manager == null)
				await Init();

			base.OnAppearing();

			Xamarin.Forms.DependencyService.Get<IMessagingNotificationClient>()?.DisableForChat(Chat?.ChatId);
			Xamarin.Forms.DependencyService.Get<IMessagingNotificationClient>()?.ClearNotifications(Manager?.ServerId, Chat?.ChatId);

			this.SetToolBarColor();
			this.UpdateToolBarItems();
			(this.MessagingUIFrame?.Content as ElvaTo.Interfaces.IDisappearable)?.OnAppearing();
			this.MessagingListFrame.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			Xamarin.Forms.DependencyService.Get<IMessagingNotificationClient>()?.EnableForChat(Chat?.ChatId);

			this.UnsetToolBarColor();
			(this.MessagingUIFrame?.Content as ElvaTo.Interfaces.IDisappearable)?.OnDisappearing();
			this.MessagingListFrame?.OnDisappearing();

			base.OnDisappearing();
		}

        #endregion Page Events

        #region Callbacks

        /// <summary>
        /// Views are disposed before the event handlers are detached and Manager is disposed; the
        /// null checks let this run when Init never completed.
        /// </summary>
        private void Cleanup()
		{
			(MessagingUIFrame?.Content as IDisposable)?.Dispose();
			this.MessagingListFrame?.Dispose();
			if (this._provider != null)
			{
				this._provider.ChatsUpdated -= ProviderOnChatsUpdated;
			}
			if (this.Manager != null)
			{
				this.Manager.UpdateUI -= Manager_UpdateUI;
				this.Manager.IsFilterApplied.PropertyChanged -= Manager_IsFilterApplied_Changed;
				this.Manager.Dispose();
				this.Manager = null;
			}
		}

		/// <summary>
		/// The chat colour is captured before opening settings so that, on close, a change can be
		/// detected; then the bar is recoloured and the sender bindings of the displayed messages
		/// are refreshed.
		/// </summary>
		private async void ChatSettingsCommand_Execute(object sender, EventArgs e)
		{
			if (this.Manager == null || !string.IsNullOrEmpty(this.Manager.WarningText.Value) || this.Chat == null || this.Chat.Deleted || _server == null)
				return;

			this.MessagingListFrame.ChatColor.UpdateCache();
			var oldColor = this.MessagingListFrame.ChatColor.Value;
			var settingsPage = new ChatSettingsPage(this.Chat, this._server);
			settingsPage.Closed += async (a, b) =>
			{
				this.Title = Chat?.DisplayName;

				this.InitConfigureButton();

				this.MessagingListFrame.ChatColor.UpdateCache();

				if (oldColor != this.MessagingListFrame.ChatColor.Value)
				{
					this.SetToolBarColor();

					foreach (var msg in this.Manager?.DisplayedMessages ?? Enumerable.Empty<Message>())
					{
						msg.RefreshMessage(nameof(Message.Sender));
						msg.RefreshMessage(nameof(Message.DisplaySender));
					}
				}

				// Settings may delete the chat, in which case the page leaves itself.
				if (this.Chat == null || this.Chat.Deleted)
				{
					await Quit();
				}
			};
			await this.Navigation.PushAsync(settingsPage);
		}

		private void OnClosed()
		{
			// Disabling the page first blocks further input while Cleanup detaches everything.
			this.IsEnabled = false;

			this.Cleanup();

			this.Closed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Local chats are loaded first, the matching chat is found by a case-insensitive ChatId
		/// compare, and the old colour is captured before UpdateChat so a colour change can be
		/// detected on the main thread.
		/// </summary>
		private async void ProviderOnChatsUpdated(object sender, EventArgs eventArgs)
		{
			if (this._provider == null)
				return;

			var localChats = await _provider.GetLocalChats(_server.Id, _server.LifeToken);
			var localChat = this.Chat == null || localChats == null ? null : localChats.FirstOrDefault(q => string.Equals(q.ChatId, Chat?.ChatId, StringComparison.CurrentCultureIgnoreCase));
			var oldValue = this.MessagingListFrame.ChatColor.Value;

			AsyncHelper.PostInMainThread(async () =>
			{
				if (this.Manager == null)
					return;

				// Assigned even when the chat was not found, so Chat becomes null in that case.
				this.Chat = localChat;

				if (localChat == null)
				{
					if (this._closed)
						return;

					// A missing chat means the user lost access: the page quits, then the removal
					// toast is shown.
					await this.Quit();
					await Messager.ToastAsync(AppResources.ExceptionSomeoneRemovedYou);
				}
				else
				{
					if(this.Manager != null)
						this.Manager.AccessLevel.Value = (PermissionLevels)localChat.UserAccessLevel;

					this.Title = localChat.DisplayName;

					this.InitConfigureButton();
					(this.MessagingUIFrame?.Content as IMessagingUIView)?.UpdateChat(localChat);
					this.MessagingListFrame.UpdateChat(localChat);

					if (oldValue != this.MessagingListFrame.ChatColor.Value)
					{
						this.SetToolBarColor();

						foreach (var msg in this.Manager?.DisplayedMessages)
						{
							msg.RefreshMessage(nameof(Message.Sender));
							msg.RefreshMessage(nameof(Message.DisplaySender));
						}
					}

					// Same once-only empty-chat warning as in the constructor, now for chats that
					// become empty later.
					if (localChat.ChatAccess.Count < 1 && !_isWarnedEmpty)
                    {
						await Messager.ToastAsync(AppResources.LabelEmptyChat);
						_isWarnedEmpty = true;
					}
				}
			});
		}

		#endregion Callbacks

		private async void ChatFilteringCommand_Execute(object sender, EventArgs e)
		{
			if (this.Manager == null || !string.IsNullOrEmpty(this.Manager.WarningText.Value))
				return;

			var filteringPage = new ChatFilteringPage(this.Chat.ChatId, this._server, this.Manager.UserFilter);
			// Nothing changes unless the filtering page reports a change.
			filteringPage.Closed += (s, isChanged) =>
			{
				if (!isChanged)
					return;

				var filter = (s as ChatFilteringPage)?.Filter;

				if (this.Manager == null)
					return;

				this.Manager.UserFilter = filter.Copy();
				// Begin and end dates are stored as UTC; a local 10:00 at UTC+2 becomes 08:00.
				this.Manager.UserFilter.BeginDate = this.Manager.UserFilter.BeginDate?.ToUniversalTime();
				this.Manager.UserFilter.EndDate = this.Manager.UserFilter.EndDate?.ToUniversalTime();

				this.Manager.ClearCurrentViewFilter();

				this.UpdateToolBarItems();
			};
			await this.Navigation.PushAsync(filteringPage);
		}

		/// <summary>
		/// Quits only when this page is on top of the navigation stack and not already closed; the
		/// pop is not animated, then _closed is set and OnClosed runs.
		/// </summary>
		private async Task Quit()
		{
			if (_closed ||
				Navigation.NavigationStack.Count == 0 ||
				Navigation.NavigationStack.LastOrDefault() != this)
			{
				return;
			}

			await Navigation.PopAsync(false);
			_closed = true;

			this.OnClosed();
		}

		public override void Dispose()
        {
			// Cleanup runs before the image cache is disposed, so views are disposed while the
			// cache still exists.
			Cleanup();

			_cacheManager?.Dispose();
			_cacheManager = null;
        }

        public override bool CancelBackButton()
		{
			// The content view gets the first chance to handle the back button; only otherwise is
			// the page closed and the base decision returned.
			if ((MessagingUIFrame?.Content as IMessagingUIView)?.CancelBackButton() == true)
				return true;

			this.OnClosed();
			return base.CancelBackButton();
		}

		private async void QRCodes_Clicked(object sender, EventArgs args)
		{
			try
			{
				// The scanner opens only when CheckScanAllowed returns true; any exception is
				// shown as an error.
				if (!await QRScannerPage.CheckScanAllowed())
					return;

				await this.Navigation.PushAsync(new QRScannerPage(), true);
			}
			catch (Exception e)
			{
				Messager.Error(e);
			}
		}
	}
}
