/*
 * Shows one zone's chat beside or above a panel of tiles, and picks the layout from the chat's
 * state and the screen orientation. When the binding context changes, Initialize rebuilds the
 * messaging provider for the zone's Source. Update then fetches the zone's chats and SetChat makes
 * the first one active by creating a MessagesPageContext. That context's UpdateUI event drives
 * UpdateLayout on the main thread, which fills tilesFrame and uiFrame, and SetDisplayMode arranges
 * the grid rows or columns using the orientation recorded by OnSizeAllocated. Dispose and the
 * IDisappearable methods drop subscriptions and switch notifications for the active chat on and
 * off.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using global::Messaging.Shared.Helpers;
using global::Messaging.Shared.Interfaces;
using global::Messaging.Shared.Models;
using global::Messaging.Shared.ViewModels;
using Net.Shared.Helpers;
using Net.Shared.Property;
using Plugin.DeviceInfo;
using ElvaTo.Core;
using static ElvaTo.Core.Converters.Converter;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Dependencies;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.Messaging.Views.UI;
using ElvaTo.Garlatia.ActionViews;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebServices.GeoServices.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessagesGarlatiaView : ContentView, IDisposable, IDisappearable
	{
		/// <summary>
		/// Which frames are visible: Tiles shows only tilesFrame, ModeUI only uiFrame, and Mixed
		/// shows both.
		/// </summary>
		private enum UIModes
		{
			Tiles,
			ModeUI,
			Mixed
		}

		private IMessagingProvider _provider;
		private ImageCacheManager _cacheManager;
		/// <summary>
		/// Null until the first size allocation; while null, SetDisplayMode only records the mode
		/// and skips the layout work.
		/// </summary>
		private bool? _portraitMode;
		/// <summary>
		/// Last requested mode, re-applied whenever the orientation flips.
		/// </summary>
		private UIModes _uiMode;
		/// <summary>
		/// Set only between OnAppearing and OnDisappearing; UpdateLayout animates the fade-out only
		/// while it is true.
		/// </summary>
		private bool _appeared;
		/// <summary>
		/// Server object the provider was built for; Initialize compares it by reference to detect
		/// a new zone source.
		/// </summary>
		private TaldaTec _server;
		/// <summary>
		/// True only for portrait Mixed layout, where UiFrame_OnSizeChanged caps the message area
		/// at 400 units.
		/// </summary>
		private bool limitMaxHeight = false;

		/// <summary>
		/// Without device-info support the ID falls back to idiom and platform, e.g. "Phone -
		/// Android".
		/// </summary>
		private string CurrentDeviceID => CrossDeviceInfo.IsSupported
			? CrossDeviceInfo.Current.Id
			: $"{Device.Idiom} - {Device.RuntimePlatform}";

		/// <summary>
		/// Null when the binding context is not a GeoLocationModel, which leaves _server null and
		/// the grid hidden.
		/// </summary>
		private GeoLocationModel Zone => BindingContext as GeoLocationModel;

		public MessagesPageContext Manager { get; private set; }

		public Chat Chat { get; private set; }
		/// <summary>
		/// Recomputed only when SetChat calls UpdateCache; transparent while no chat is active.
		/// </summary>
		public Cached<Color> ChatColor { get; }

		public bool IsKeyboardOpened
		{
			// Reads false and ignores writes while no chat manager exists.
			get => Manager?.IsKeyboardOpened.Value ?? false;
			set
			{
				if (Manager != null) Manager.IsKeyboardOpened.Value = value;
			}
		}

		public MessagesGarlatiaView()
		{
			_cacheManager = new ImageCacheManager();
			ChatColor = new Cached<Color>(() => Chat == null ? Color.Transparent : Color.FromHex(Chat.ColorString));
			this.InitializeComponent();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Determine portrait/landscape mode
			if (_portraitMode.HasValue)
			{
				// Re-layout only on a real orientation change, e.g. stored portrait then width
				// 800, height 600; a square size counts as landscape because height > width is
				// false.
				if (width >= height && _portraitMode.Value || width < height && !_portraitMode.Value)
				{
					_portraitMode = (height > width);
					SetDisplayMode(_uiMode);
				}
			}
			else
			{
				// First allocation: record the orientation and apply the mode requested before it
				// was known.
				_portraitMode = (height > width);
				SetDisplayMode(_uiMode);
			}
		}

		protected override async void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			await Initialize();
		}

		public async Task Initialize()
		{
			try
			{
				// A new Source object means a new user: the converters get its username and device
				// ID, and the old provider is unsubscribed and disposed so a fresh one is built
				// below.
				if (!ReferenceEquals(_server, Zone?.Source))
				{
					_server = Zone?.Source;
					Messager.LogTrace("[MIXED]", $"Initialize: _server = {Zone?.Source}");
					var currentDeviceID = CurrentDeviceID;
					UserColorConverter.CurrentUser = _server?.Username;
					UserColorConverter.CurrentDeviceID = currentDeviceID;
					MessageLayoutConverter.CurrentUser = _server?.Username;
					MessageLayoutConverter.CurrentDeviceID = currentDeviceID;
					MessageSenderGridColumnConverter.CurrentUser = _server?.Username;
					MessageSenderGridColumnConverter.CurrentDeviceID = currentDeviceID;

					if (_provider != null)
					{
						_provider.ChatsUpdated -= ProviderOnChatsUpdated;
						(_provider as IDisposable)?.Dispose();
						_provider = null;
					}
				}

				if (_server == null && _provider != null)
				{
					_provider.ChatsUpdated -= ProviderOnChatsUpdated;
					(_provider as IDisposable)?.Dispose();
					_provider = null;
				}

				// Subscribe before Update so later chat changes from the provider also refresh the
				// view.
				if (_server != null && _provider == null)
				{
					_provider = new MessagingProvider(_server);
					_provider.ChatsUpdated += ProviderOnChatsUpdated;
				}

				// Runs even when the source is unchanged, so re-binding the same zone still
				// refreshes the chat.
				await Update();
			}
			catch (Exception exc)
			{
				await Messager.ErrorAsync(exc, "Tiles initialization error");
			}
		}

		private void ProviderOnChatsUpdated(object sender, EventArgs eventArgs)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				// The provider may have been dropped by Dispose or Initialize before this queued
				// callback runs.
				if (_provider == null) return;
				await Update();
			});
		}

		private async Task Update()
		{
			try
			{
				// With no provider or server, UpdateLayout shows the disabled, hidden state.
				if (_provider == null || _server == null)
				{
					Messager.LogTrace("[MIXED]", "GetZoneChats: Update: _provider == null || _server == null");
					await UpdateLayout();
					return;
				}

				// Only the first chat of the zone is used; an empty list gives null, and SetChat
				// then clears the manager.
				var chats = await _provider.GetZoneChats(_server.Id, Zone.FullName, _server.LifeToken);
				Messager.LogTrace("[MIXED]", $"GetZoneChats: chats.Count={chats.Count}");
				await SetChat(chats.FirstOrDefault());
				return;
			}
			catch (Exception exc)
			{
				await Messager.ErrorAsync(exc, "Messages service update error");
			}
		}

		/// <summary>
		/// Set new chat as active for the screen.
		/// </summary>
		private async Task SetChat(Chat chat)
		{
			// Same chat ID, ignoring case, keeps the current manager and skips reloading messages.
			if (Chat != null && chat != null && string.Equals(Chat.ChatId, chat.ChatId, StringComparison.CurrentCultureIgnoreCase))
			{
				return;
			}

			// The old manager is unsubscribed before disposal so its late events cannot re-layout
			// the new chat.
			if (Manager != null)
			{
				Manager.UpdateUI -= Manager_UpdateUI;
				Manager.Dispose();
			}

			// Chat still holds the outgoing chat here, so its notifications are turned back on
			// before the switch.
			DependencyService.Get<IMessagingNotificationClient>()?.EnableForChat(Chat?.ChatId);

			Chat = chat;
			ChatColor.UpdateCache();
			if (chat != null)
			{
				// Notifications stay off for the chat while it is on screen.
				DependencyService.Get<IMessagingNotificationClient>()?.DisableForChat(Chat?.ChatId);
				DependencyService.Get<IMessagingNotificationClient>()
					?.ClearNotifications(Manager?.ServerId, Chat?.ChatId);

				Messager.LogTrace("[MIXED]", $"SetChat: chat={chat.DisplayName}");
				// The manager reuses this view's provider and the server's credentials; the chat's
				// access level is cast to PermissionLevels.
				Manager = new MessagesPageContext(_provider, Chat.ChatId,
					_server.Id, _server.LifeToken,
					_server.Username, CurrentDeviceID)
				{
					InvertedMessage = AppConfiguration.Config.InvertedMessages,
					AccessLevel = {Value = (PermissionLevels) chat.UserAccessLevel}
				};
				Manager.UpdateUI += Manager_UpdateUI;
				// Manager has a private setter that raises nothing, so bindings are notified by
				// hand.
				OnPropertyChanged("Manager");
				statusView.BindingContext = Manager;

				// Queues a first layout pass at once instead of waiting for the manager's first
				// event.
				Manager_UpdateUI(this, EventArgs.Empty);

				// A chat with no access entries only triggers a toast; loading still continues.
				if (chat.ChatAccess.Count < 1) await Messager.ToastAsync(AppResources.LabelEmptyChat);

				await Manager.DownloadLastMessages();
			}
			else
			{
				Manager = null;
				await UpdateLayout();
			}
		}

		private void Manager_UpdateUI(object sender, EventArgs e)
		{
			// Nothing awaits this lambda, so errors are caught here and reported through Messager.
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					await UpdateLayout();
				}
				catch (Exception exc)
				{
					await Messager.ErrorAsync(exc, "Messages service update error");
				}
			});
		}

		private async Task UpdateLayout()
		{
			// Disabled state: the grid fades out (or is hidden at once before appearing), the
			// message UI is removed, and the tiles show the zone only.
			if (_provider == null || _server == null)
			{
				Messager.LogTrace("[MIXED]", "UpdateLayout: _provider == null || _server == null");
				layoutGrid.IsEnabled = false;
				if (_appeared) await layoutGrid.FadeTo(0, 100);
				else layoutGrid.Opacity = 0;
				await ClearUIFrameAsync();
				tilesFrame.Initialize(_cacheManager, Zone);
				await tilesFrame.RefreshAsync();
				return;
			}

			layoutGrid.IsEnabled = true;
			// Fade in only when the grid is not already fully visible.
			if (layoutGrid.Opacity < 0.999) await layoutGrid.FadeTo(1, 100);

			// No manager, or a manager asking for the messages list, means a tiles-only layout.
			if (Manager == null || Manager.DisplayMessagesList.Value)
			{
				Messager.LogTrace("[MIXED]", $"UpdateLayout: home tiles {Zone.FullName}");
				await ClearUIFrameAsync();
				SetDisplayMode(UIModes.Tiles);
				tilesFrame.Initialize(_cacheManager, Zone);
				await tilesFrame.RefreshAsync();
				return;
			}

			// The helper picks both the messages to show and the kind of view to show them in.
			var messages = MessagingUIHelper.GetMessagesToDisplay(Manager, out ViewTypes viewType);
			Messager.LogTrace("[GARLATIA]", $"UpdateLayout: {viewType}");
			switch (viewType)
			{
				case ViewTypes.None:
				// Tile view types show the messages inside tilesFrame, so the separate message UI
				// is removed.
				case ViewTypes.Tiles:
					Messager.LogTrace("[MIXED]", $"UpdateLayout: viewType={viewType} Zone={Zone?.FullName}; Chat={Chat?.ChatId}; messages={string.Join(",", messages?.Select(x => x.Text) ?? Enumerable.Empty<string>())}");
					await ClearUIFrameAsync();
					SetDisplayMode(UIModes.Tiles);
					tilesFrame.Initialize(_cacheManager, Zone, Manager, messages);
					await tilesFrame.RefreshAsync();
					return;
				case ViewTypes.Page:
				// Page always gets ModeUI; any other type gets Mixed only if tiles exist, e.g.
				// three ordered tiles give Mixed and none gives ModeUI.
				default:
					Messager.LogTrace("[MIXED]", $"UpdateLayout: viewType={viewType} Zone={Zone?.FullName}; Chat={Chat?.ChatId}; messages={string.Join(",", messages?.Select(x => x.Text) ?? Enumerable.Empty<string>())}");
					SetDisplayMode(UIModes.Tiles);
					tilesFrame.Initialize(_cacheManager, Zone);
					await tilesFrame.RefreshAsync();
					if (viewType != ViewTypes.Page && tilesFrame?.CurrentLocationViewModel?.OrderedTiles?.Any() == true)
						SetDisplayMode(UIModes.Mixed);
					else
						SetDisplayMode(UIModes.ModeUI);

					break;
			}

			// The current content is passed in so the factory can return the same instance for
			// reuse.
			var currentUi = MessagingUIFactory.GetView(
				uiFrame.Content,
				messages,
				_cacheManager,
				Manager,
				_server,
				ChatColor,
				viewType);
			// A reused view is refreshed in place, without a fade.
			if (ReferenceEquals(uiFrame.Content, currentUi))
			{
				if (currentUi is IMessagingUIView refreshUi)
					await refreshUi.RefreshAsync();
			}
			else
			{
				// A new view starts transparent and is refreshed before its 100 ms fade-in, so
				// stale content never shows.
				await ClearUIFrameAsync();
				if (currentUi != null)
				{
					currentUi.Opacity = 0;
					uiFrame.Content = currentUi;
					if (currentUi is IMessagingUIView refreshUi)
						await refreshUi.RefreshAsync();
					await currentUi.FadeTo(1, 100);
				}
			}
			// No view from the factory means nothing to show in uiFrame, so fall back to tiles
			// only.
			if (currentUi == null)
			{
				SetDisplayMode(UIModes.Tiles);
			}
		}

		// Switch layout mode: tiles, ui messages, tiles + ui.
		private void SetDisplayMode(UIModes mode)
		{
			_uiMode = mode;
			if (!_portraitMode.HasValue) return;

			limitMaxHeight = false;
			// Portrait uses one column: tiles in row 0, messages in row 1.
			if (_portraitMode.Value)
			{
				firstColumn.Width = GridLength.Star;
				secondColumn.Width = new GridLength(0, GridUnitType.Absolute);
				Grid.SetColumn(tilesFrame, 0);
				Grid.SetColumn(uiFrame, 0);

				Grid.SetRow(tilesFrame, 0);
				Grid.SetRow(uiFrame, 1);
				switch (_uiMode)
				{
					case UIModes.Mixed:
						// Mixed sizes the message row to its content, so the 400-unit cap applies
						// here.
						limitMaxHeight = true;
						firstRow.Height = GridLength.Star;
						secondRow.Height = GridLength.Auto;
						tilesFrame.IsVisible = true;
						uiFrame.IsVisible = true;
						break;
					case UIModes.ModeUI:
						firstRow.Height = new GridLength(0, GridUnitType.Absolute);
						secondRow.Height = GridLength.Star;
						tilesFrame.IsVisible = false;
						uiFrame.IsVisible = true;
						break;
					default: // UIModes.Tiles:
						firstRow.Height = GridLength.Star;
						secondRow.Height = new GridLength(0, GridUnitType.Absolute);
						tilesFrame.IsVisible = true;
						uiFrame.IsVisible = false;
						break;
				}
			}
			else
			{
				// Landscape uses one row: tiles in column 0, messages in column 1, and Mixed gives
				// messages a fixed 400-unit width.
				firstRow.Height = GridLength.Star;
				secondRow.Height = new GridLength(0, GridUnitType.Absolute);

				Grid.SetRow(tilesFrame, 0);
				Grid.SetRow(uiFrame, 0);
				Grid.SetColumn(tilesFrame, 0);
				Grid.SetColumn(uiFrame, 1);
				switch (_uiMode)
				{
					case UIModes.Mixed:
						firstColumn.Width = GridLength.Star;
						secondColumn.Width = new GridLength(400, GridUnitType.Absolute);
						tilesFrame.IsVisible = true;
						uiFrame.IsVisible = true;
						break;
					case UIModes.ModeUI:
						firstColumn.Width = new GridLength(0, GridUnitType.Absolute);
						secondColumn.Width = GridLength.Star;
						tilesFrame.IsVisible = false;
						uiFrame.IsVisible = true;
						break;
					default: // UIModes.Tiles:
						firstColumn.Width = GridLength.Star;
						secondColumn.Width = new GridLength(0, GridUnitType.Absolute);
						tilesFrame.IsVisible = true;
						uiFrame.IsVisible = false;
						break;
				}
			}

			// Clears any earlier cap (-1 means unset), so a mode without the limit can grow
			// freely.
			uiFrame.HeightRequest = -1;
		}

		private void UiFrame_OnSizeChanged(object sender, EventArgs e)
		{
			if (!limitMaxHeight) return; // We are using layout with tiles/ui, not only ui.
			// E.g. a height of 550 is capped to 400; heights up to 400 are left as they are.
			if (uiFrame.Height > 400)
				uiFrame.HeightRequest = 400;
		}

		private async Task ClearUIFrameAsync()
		{
			// Fade only a visible view, then dispose it, because the frame owns its content.
			var oldView = uiFrame.Content;
			if (oldView != null && oldView.Opacity > 0)
				await oldView.FadeTo(0,100);
			(uiFrame.Content as IDisposable)?.Dispose();
			uiFrame.Content = null;
		}

		#region Interfaces implementation

		#region IDisposable

		/// <summary>
		/// Releases the message UI, the tiles, the provider, the manager and the image cache,
		/// unhooking each event first so no callback reaches a disposed view.
		/// </summary>
		public void Dispose()
		{
			(uiFrame.Content as IDisposable)?.Dispose();
			uiFrame.Content = null;
			tilesFrame?.Dispose();
			if (_provider != null)
			{
				_provider.ChatsUpdated -= ProviderOnChatsUpdated;
				(_provider as IDisposable)?.Dispose();
				_provider = null;
			}

			if (Manager != null)
			{
				Manager.UpdateUI -= Manager_UpdateUI;
				Manager.Dispose();
				Manager = null;
			}

			_cacheManager?.Dispose();
			_cacheManager = null;
		}

		#endregion

		#region IDisappearable

		/// <summary>
		/// Marks the view as shown, silences notifications for the active chat and forwards the
		/// call to child views.
		/// </summary>
		public void OnAppearing()
		{
			_appeared = true;
			DependencyService.Get<IMessagingNotificationClient>()?.DisableForChat(Chat?.ChatId);
			DependencyService.Get<IMessagingNotificationClient>()?.ClearNotifications(Manager?.ServerId, Chat?.ChatId);

			(uiFrame.Content as IDisappearable)?.OnAppearing();
			foreach (var v in layoutGrid.Children.OfType<IDisappearable>()) v.OnAppearing();
		}

		/// <summary>
		/// Turns the active chat's notifications back on and forwards the call; _appeared is
		/// cleared last.
		/// </summary>
		public void OnDisappearing()
		{
			DependencyService.Get<IMessagingNotificationClient>()?.EnableForChat(Chat?.ChatId);
			(uiFrame.Content as IDisappearable)?.OnDisappearing();
			foreach (var v in layoutGrid.Children.OfType<IDisappearable>()) v.OnDisappearing();
			_appeared = false;
		}

		#endregion

		#endregion
	}
}
