/*
 * Shows a server's messages as a tabbed page of components, with floating action bubbles and
 * toolbar items, all built from the XML extras of those messages. Initialize stores the server and
 * message list, drops earlier components, then builds tabs, bubbles and toolbar items from child
 * elements named "Tab", "Bubble" and "ToolbarItem"; OnParentSet builds the toolbar items again
 * once a parent page exists. RefreshAsync and tab selection go through InitComponents, which
 * deserializes components once, subscribes their connected variables for fast polling and binds
 * the chosen page's components into uiGrid. Taps on bubbles, toolbar items and components go
 * through SendMessageCommand to the manager's AutoResponseCommand.
 */
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Effects;
using ElvaTo.CustomControls.TabView;
using ElvaTo.Helpers;
using ElvaTo.Helpers.Gestures;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.Messaging.Views.UI.Components;
using ElvaTo.Messaging.Views.UI.Components.Models;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WatchList;
using ElvaTo.WatchList.Dependencies;
using ElvaTo.WatchList.EventArgs;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using ElvaTo.WebServices.RealTimeData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MenuItem = Messaging.Shared.Models.MenuItem;

namespace ElvaTo.Messaging.Views.UI
{
	// Learn more about making custom code visible in the Xamarin.Forms previewer
	// by visiting https://aka.ms/xamarinforms-previewer
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomPageMessageView : ContentView, IMessagingUIView, IDisappearable, IDisposable
	{
		#region Properties

		public TaldaTec Server { get; private set; }
		public IList<Message> Messages { get; private set; }

		/// <summary>
		/// Static, so one lock serializes refreshes across every instance of this view, not just
		/// this one.
		/// </summary>
		private readonly static AsyncLock RefreshMutex = new AsyncLock();

		public MessagesPageContext Manager { get; private set; }

		/// <summary>
		/// Static set of the toolbar items this type has put on a page, shared by all instances;
		/// InitToolbarItems and Dispose use it to take those items off ParentPage again.
		/// </summary>
		private static HashSet<ToolbarItem> ToolbarItems = new HashSet<ToolbarItem>();

		public Cached<Color> ChatColor { get; set; }

		public ICommand SendMessageCommand { get; private set; }

		/// <summary>
		/// Each read starts a new lock acquisition; awaiting it yields an IDisposable that releases
		/// the lock. ConfigureAwait(false) lets the continuation leave the UI thread, which is why
		/// InitComponents marshals its binding to the main thread.
		/// </summary>
		private static ConfiguredTaskAwaitable<IDisposable> RefreshLock => RefreshMutex.LockAsync().ConfigureAwait(false);

		#endregion

		#region Privates

		private bool disposed;
		private ImageCacheManager _cacheManager;
		/// <summary>
		/// Lazy, so the client is built only when an image or component first needs it; the factory
		/// reads Server at that moment, so Initialize must have set Server before then.
		/// </summary>
		private Lazy<GeoLocationWebClient> _geolocaWebClient;

		private WatchListProvider _variablesProvider;
		/// <summary>
		/// Page key of the components last bound to uiGrid; RefreshAsync prefers it and
		/// InitComponents compares against it.
		/// </summary>
		private string _displayedPage;
		private List<Component> _components;

		/// <summary>
		/// Components with at least one string in ConnectedVariables; they define the variable
		/// subscription and receive value updates.
		/// </summary>
		private IEnumerable<Component> ConnectedComponents
		{
			get
			{
				if (_components != null)
					return _components.Where(c => c.ConnectedVariables.OfTypeOrNull<string>().Any());
				else
					return Enumerable.Empty<Component>();
			}
		}

		private Page ParentPage => ElvaTo.Core.Misc.FindPage(this);

		#endregion

		/// <summary>
		/// True when either side is null, the hostnames differ ignoring case, the counts differ, or
		/// any position holds a different message. Example: same host, stored [a, b] against new
		/// [b, a] gives equal counts, but SequenceEqual fails, so the result is true.
		/// </summary>
		public bool IsChanged(TaldaTec server, List<Message> messages)
		{
			if (this.Messages == null || messages == null || this.Server == null || server == null)
				return true;

			if (!String.Equals(this.Server.Hostname, server.Hostname, StringComparison.CurrentCultureIgnoreCase))
				return true;

			if (this.Messages.Count != messages.Count)
				return true;

			return !this.Messages.SequenceEqual(messages);
		}

		public CustomPageMessageView() : this(new ElvaTo.Helpers.ImageCacheManager(), null) { }

		public CustomPageMessageView(ImageCacheManager imageCacheManager, MessagesPageContext manager)
		{
			SendMessageCommand = new Command<object>(SendMessage, CanSendMessage);
			Manager = manager;

			InitializeComponent();
			// XAML bindings resolve against this view's own properties.
			BindingContext = this;

			this._variablesProvider = new WatchListProvider();
			// Subscribed once per instance here and removed again in Dispose.
			this._variablesProvider.ValueReceived += VariablesProvider_ValueReceived;

			_cacheManager = imageCacheManager;
			_geolocaWebClient = new Lazy<GeoLocationWebClient>(() => new GeoLocationWebClient(Server.Authenticator, Server.RegistryService));
			// Static event; Dispose unsubscribes, since the event would otherwise hold a reference
			// to this view.
			AppHexColors.ThemeChanged += AppHexColors_ThemeChanged;
		}

		protected override void OnParentSet()
		{
			// ParentPage is looked up anew on every read, so this returns until the view sits
			// inside a page.
			if (ParentPage == null)
				return;

			// "Called after the parent is actually set.
			// You cannot rely on the parent being set in the constructor. 
			// Override this method to do any initialization that rely on the parent being set."
			var selectedTab = tabsView.Tabs.FirstOrDefault(x => x.IsSelected);
			if (selectedTab != null)
				ParentPage.Title = selectedTab.Text;

			// Need to init toolbaritems here now, since pageview/parentpage gets initialized after
			// initialisation of messages
			InitToolbarItems();

			// "Default implementation of OnParentSet doesn't do anything."
			base.OnParentSet();
		}

		/// <summary>
		/// Reapplies the same theme colors InitTabs uses, so tabs follow a theme switch.
		/// </summary>
		private void AppHexColors_ThemeChanged(object sender, EventArgs e)
		{
			foreach (var tab in tabsView.Tabs)
			{
				tab.SelectedColor = Color.FromHex(AppHexColors.Theme30);
				tab.UnSelectedColor = Color.FromHex(AppHexColors.Black01);
			}
		}

		#region IMessagingUIView implementations

		/// <summary>
		/// Server and Messages are set first because every Init method reads them. Resetting
		/// disposed lets a disposed view be reused, and Cleanup drops old components so the next
		/// InitComponents rebuilds them from the new messages.
		/// </summary>
		public void Initialize(TaldaTec server, IList<Message> messages)
		{
			this.Server = server;
			this.Messages = messages;

			disposed = false;
			Cleanup();
			InitTabs();
			InitBubbles();
			InitToolbarItems();
		}

		public async Task RefreshAsync()
		{
			try
			{
				// After Dispose the view is disabled and no refresh happens.
				if (disposed)
				{
					Messager.LogTrace("[MESSAGING][TESTTT][AA]", "CustomPageMessageView DISPOSED!!!!");

					IsEnabled = false;
					return;
				}

				using (await RefreshLock)
				{
					var pages = tabsView.Tabs.Select(x => (x.Tag as MenuItem).Page);
					// Keeps the displayed page if some tab still carries it, else uses the page of
					// the selected tab index, else an empty string. Example: tab pages ["a", "b"],
					// displayed "c", SelectedTabIndex 1 gives "b"; with no tabs ElementAtOrDefault
					// yields null and the page becomes "".
					var page = (pages.Contains(_displayedPage) ? _displayedPage : pages.ElementAtOrDefault(tabsView.SelectedTabIndex)) ?? string.Empty;

					// InitComponents returns early when the page equals _displayedPage and the
					// components exist, so a refresh to the same page does not rebuild anything.
					await InitComponents(page).ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				// Any failure, including a failed variable subscription, ends here and is only
				// logged.
				Messager.LogTrace("[MESSAGING]", $"CustomPageMessageView Navigation error {e.Message} | {e.StackTrace}");
			}
		}

		/// <summary>
		/// Only keeps the page title in step with the selected tab.
		/// </summary>
		public void UpdateChat(Chat chat)
		{
			if (ParentPage == null)
				return;

			var selectedTab = tabsView.Tabs.FirstOrDefault(x => x.IsSelected);
			if (selectedTab != null)
				ParentPage.Title = selectedTab.Text;
		}

		#endregion

		#region Commands

		/// <summary>
		/// Accepts two tuple shapes, (text, object, id) and (text, id); true only when the text is
		/// non-empty. Null, other types or a failing cast give false.
		/// </summary>
		private bool CanSendMessage(object x)
		{
			try
			{
				if (x is ValueTuple<string, object, Guid>)
				{
					var tuple = ((string, object, Guid))x;
					return !string.IsNullOrEmpty(tuple.Item1);
				}
				else if (x is ValueTuple<string, Guid>)
				{
					var tuple = ((string, Guid))x;
					return !string.IsNullOrEmpty(tuple.Item1);
				}

				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Forwards the whole tuple unchanged to the manager's AutoResponseCommand; errors are
		/// logged rather than thrown back into the tap handler.
		/// </summary>
		private void SendMessage(object x)
		{
			try
			{
				if (x is ValueTuple<string, object, Guid>)
				{
					var tuple = ((string, object, Guid))x;
					if (!string.IsNullOrEmpty(tuple.Item1))
						Manager.AutoResponseCommand.Execute(tuple);
				}
				else if (x is ValueTuple<string, Guid>)
				{
					var tuple = ((string, Guid))x;
					if (!string.IsNullOrEmpty(tuple.Item1))
						Manager.AutoResponseCommand.Execute(tuple);
				}
			}
			catch (Exception e)
			{
				Messager.LogError("[MESSAGING]", e);
			}
		}

		#endregion

		#region Tabs

		/// <summary>
		/// One SvTab per "Tab" element, in the order the menu dictionary enumerates. TabId counts
		/// 0, 1, 2 as the Select lambda runs, which happens once during ToList.
		/// </summary>
		private void InitTabs()
		{
			var menuItems = GetMenuItems(Server, Messages, "Tab");
			int index = 0;

			tabsView.Tabs = menuItems.Select(x =>
			{
				var tab = new SvTab
				{
					TabId = index++,
					TabView = new ContentView(),
					Text = x.Value.Item3.Description,
					SelectedColor = Color.FromHex(AppHexColors.Theme30),
					UnSelectedColor = Color.FromHex(AppHexColors.Black01),
					TextSize = 12,
					ImageSize = 24,
					TabPadding = 2,
					Tag = x.Value.Item3,
				};

				// Not awaited. Once the image is set, the tab waits 500 ms and reapplies its
				// selected state unless the view was disposed meanwhile.
				LoadImageAsync(
					async img =>
					{
						tab.TabImage = img;

						// "Animation freeze workaround: Refresh after the page has been shown and renderer has been created"
						await Task.Delay(500);
						if (disposed) return;

						tab.SetSelectedState();
					},
					x.Value.Item3.Image,
					"ItemUnselected.png");

				return tab;
			}).ToList();

			// Init command after creation, since TabView init references this command
			tabsView.TabSelectedCommand = new Command<SvTab>(
				async x =>
				{
					if (ParentPage == null)
						return;

					ParentPage.Title = x.Text;
					// A tab without a page shows "", which matches only components with an empty
					// Page.
					await InitComponents((x.Tag as MenuItem).Page ?? string.Empty);
				});

			// 56 units with tabs; otherwise the row shrinks to 1 so the tab strip is hidden.
			tabsRow.Height = new GridLength(tabsView.Tabs.Count > 0 ? 56 : 1);
		}

		#endregion

		#region Bubbles

		/// <summary>
		/// The frame shows only when at least one "Bubble" element exists. Old recognizers are
		/// cleared so a repeated Initialize does not stack tap handlers.
		/// </summary>
		private void InitBubbles()
		{
			var menuItems = GetMenuItems(Server, Messages, "Bubble");
			bubblesFrame.IsVisible = menuItems.Count > 0;
			bubblesFrame.GestureRecognizers.Clear();

			// ChatColor is the binding source, so the frame follows its Value.
			bubblesFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Value", BindingMode.Default, null, null, null, ChatColor));

			// One bubble: tapping the frame sends its value directly. Several: the expandable
			// button is shown and its stack gets one button per bubble.
			if (menuItems.Count == 1)
			{
				var (_, message, menu) = menuItems.Values.First();
				singleBubbleButton.IsVisible = true;
				multiBubbleButton.IsVisible = false;

				bubblesFrame.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = SendMessageCommand,
					CommandParameter = (menu.Value, message.MessageID)
				});

				LoadImageAsync(
					img => singleBubbleButton.Source = img,
					menu.Image,
					"plus.png");
			}
			else if (menuItems.Count > 1)
			{
				singleBubbleButton.IsVisible = false;
				multiBubbleButton.IsVisible = true;
				bubbleStack.Children.Clear();

				foreach (var (server, message, menu) in menuItems.Values)
				{
					var button = new TouchSupportFrame
					{
						Rotation = 180,
						Padding = new Thickness(0),
						BackgroundColor = Color.Transparent,
						TapCommand = SendMessageCommand,
						CommandParameter = (menu.Value, message.MessageID),
						Content = new DrabeLia
						{
							Aspect = Aspect.AspectFit,
							WidthRequest = 30d, HeightRequest = 30d,
							Effects = { new TintImageEffect(Color.White) }
						}
					};

					// Closes the expanded bubble menu after a choice.
					button.Tapped += (a, b) => multiBubbleButton.IsExpanded = false;

					LoadImageAsync(
						img => ((button.Content as DrabeLia)).Source = img,
						menu.Image,
						"ItemUnselected.png");

					bubbleStack.Children.Add(button);
				}
			}
		}

		#endregion

		#region ToolbarItems

		private void InitToolbarItems()
		{
			// Menu items are collected before the parent check; with no parent page nothing is
			// added.
			var menuItems = GetMenuItems(Server, Messages, "ToolbarItem");

			if (ParentPage == null)
				return;

			// Clear existing ToolbarItems from Page, otherwise they would be duplicated
			foreach (var item in ToolbarItems.ToList())
			{
				ToolbarItems.Remove(item);
				ParentPage.ToolbarItems.Remove(item);
			}

			// More than three items moves all of them to the secondary order; three or fewer stay
			// primary. Example: four items all go to the secondary order.
			foreach (var (_, message, menu) in menuItems.Values)
			{
				var button = new ToolbarItem
				{
					Text = menu.Description,
					Order = menuItems.Values.Count > 3 ? ToolbarItemOrder.Secondary : ToolbarItemOrder.Primary,
					Priority = 1, // Sorts automatically from 0 (left) to n (right), which outweighs the order in the bar above
					Effects = { new TintImageEffect(Color.White) },
					CommandParameter = (menu.Value, message.MessageID),
					Command = SendMessageCommand,
				};

				// Recorded in the static set so the next call or Dispose can remove it.
				ToolbarItems.Add(button);
				ParentPage.ToolbarItems.Add(button);

				LoadImageAsync(
					img => button.IconImageSource = img,
					menu.Image,
					null);
			}
		}

		#endregion

		#region Components

		private async Task InitComponents(string page)
		{
			// Same page as shown with components present: nothing to rebuild. Initialize calls
			// Cleanup, which sets _components to null, so a re-initialized view showing the same
			// page is rebuilt here.
			if (_displayedPage == page && _components != null)
				return;

			_displayedPage = page;

			// Creation may await a subscription, so disposed is checked again afterwards.
			await EnsureComponentsCreated();
			if (disposed) return;

			// RefreshAsync awaits with ConfigureAwait(false), so setting the items source is
			// marshalled to the main thread.
			await AsyncHelper.RunInMainThread(
				() => BindableLayout.SetItemsSource(uiGrid, BuildComponents(page)),
				default(CancellationToken));
		}

		/// <summary>
		/// Keeps components whose trimmed Page is empty or equals page ignoring case, sorts them by
		/// Order descending with non-numeric Order counted as 0, then groups forms. Example: Orders
		/// "2", "x", "5" come out as 5, 2, x; ties keep dictionary order because OrderByDescending
		/// is stable.
		/// </summary>
		private List<Component> BuildComponents(string page)
		{
			return BuildForms(
				_components
					.Select(c => new { c, Page = c.Page?.Trim() ?? string.Empty })
					.Select(a => new { a, Order = int.TryParse(a.c.Order, out var order) ? order : 0 })
					.Where(a => string.IsNullOrEmpty(a.a.Page) || string.Equals(page, a.a.Page, StringComparison.OrdinalIgnoreCase))
					.OrderByDescending(a => a.Order)
					.Select(a => a.a.c))
				.ToList();
		}

		/// <summary>
		/// Runs its body once per Cleanup cycle. Polling starts only after SubscribeToVariables
		/// succeeds; a failed subscription throws before polling starts.
		/// </summary>
		private async Task EnsureComponentsCreated()
		{
			if (_components != null)
				return;

			_components = DeserializeComponents();

			if (_components.Any(x => x.ConnectedVariables.OfTypeOrNull<string>().Any()))
			{
				await SubscribeToVariables();
				if (disposed) return;

				_variablesProvider.StartFastPolling(OnVariablesRefreshError);
			}
		}

		#endregion

		#region Variables

		/// <summary>
		/// Messages are processed in list order. A "page" message adds each child element as a
		/// component keyed by its trimmed name, ignoring case, so a later component with the same
		/// name replaces an earlier one. A "removetiles" message with a blank value clears
		/// everything; otherwise it removes the names split on spaces, tabs, commas and semicolons,
		/// e.g. "a, b;c" removes a, b and c.
		/// </summary>
		private List<Component> DeserializeComponents()
		{
			// Begin <tiles/> list
			var componentDictionary = new Dictionary<string, Component>(StringComparer.CurrentCultureIgnoreCase);

			foreach (var message in Messages ?? Enumerable.Empty<Message>())
			{
				switch (Extras.GetType(message.CompiledExtra))
				{
					case "page":
						foreach (var element in message.CompiledExtra?.Elements() ?? Enumerable.Empty<XElement>())
						{
							// Begin <tile/> object
							// 1. Unknwon messages are filtered and cause a null component
							// 2. Deserialization and deeper initialization is performed in the constructor
							Component component = ComponentFactory.TryCreate(element, Server, message);

							var componentName = component?.Name?.Trim();
							if (string.IsNullOrWhiteSpace(componentName))
								continue;

							// Shared services and the command are handed over before the
							// component's Initialize runs.
							component.CacheManager = _cacheManager;
							component.WebClient = _geolocaWebClient;
							component.SendMessageCommand = SendMessageCommand;
							component.Initialize();

							componentDictionary[componentName] = component;
							// End <tile/> object
						}
						break;
					case "removetiles":
						if (string.IsNullOrWhiteSpace(message.CompiledExtra.Value))
						{
							componentDictionary.Clear();
							break;
						}

						var removeTargets = message.CompiledExtra.Value.Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim());
						foreach (var target in removeTargets)
							componentDictionary.Remove(target);
						break;
				}
			}
			// End <tiles/> list

			return componentDictionary.Values.ToList();
		}

		/// <summary>
		/// Consecutive FormComponents are grouped under one FormContainerComponent that copies the
		/// first form's server, message, services, name, page and order; any other component ends
		/// the run. Example: [Text, FormA, FormB, Image, FormC] becomes [Text, Container(A, B),
		/// Image, Container(C)].
		/// </summary>
		private List<Component> BuildForms(IEnumerable<Component> components)
		{
			var newComponents = new List<Component>();
			FormContainerComponent formContainerComponent = null;

			foreach (var component in components)
			{
				// Items that are not connected to a form should be directly added to the messages list
				if (!(component is FormComponent formComponent))
				{
					formContainerComponent = null;
					newComponents.Add(component);
					continue;
				}

				// Item is a child of the current FormContainer, therefore just add it
				if (formContainerComponent != null)
				{
					formContainerComponent.Children.Add(formComponent);
					continue;
				}

				// This is the first child of the FormContainer
				formContainerComponent = new FormContainerComponent
				{
					Server = formComponent.Server,
					Message = formComponent.Message,
					CacheManager = formComponent.CacheManager,
					WebClient = formComponent.WebClient,
					SendMessageCommand = formComponent.SendMessageCommand,

					Name = formComponent.Name,
					Page = formComponent.Page,
					Order = formComponent.Order,
				};

				formContainerComponent.Initialize();
				formContainerComponent.Children.Add(formComponent);
				newComponents.Add(formContainerComponent);
			}

			return newComponents;
		}

		/// <summary>
		/// Uses only child elements with the given node name, keyed by their trimmed id attribute
		/// ignoring case; elements without an id are skipped and a later id replaces an earlier
		/// one. "removetiles" works as in DeserializeComponents, so one such message affects tabs,
		/// bubbles, toolbar items and components alike.
		/// </summary>
		private static Dictionary<string, (TaldaTec, Message, MenuItem)> GetMenuItems(TaldaTec server, IList<Message> messages, string collectionNodeName)
		{
			// Begin <tile/> list
			var menuDictionary = new Dictionary<string, (TaldaTec, Message, MenuItem)>(StringComparer.CurrentCultureIgnoreCase);

			foreach (var message in messages ?? Enumerable.Empty<Message>())
			{
				switch (Extras.GetType(message.CompiledExtra))
				{
					case "page":
						// Begin <tile/> object
						foreach (var element in message.CompiledExtra?.Elements(collectionNodeName) ?? Enumerable.Empty<XElement>())
						{
							var elementId = element.Attribute("id")?.Value?.Trim();
							if (string.IsNullOrWhiteSpace(elementId))
								continue;

							menuDictionary[elementId] = (server, message, MenuItem.FromXml(element));
						}
						// End <tile/> object
						break;
					case "removetiles":
						if (string.IsNullOrWhiteSpace(message.CompiledExtra.Value))
						{
							menuDictionary.Clear();
							break;
						}

						var removeTargets = message.CompiledExtra.Value.Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim());
						foreach (var target in removeTargets)
							menuDictionary.Remove(target);
						break;
				}
			}
			// End <tile/> list

			return menuDictionary;
		}

		/// <summary>
		/// async void, so callers do not wait; every exception is caught here. No image id sets
		/// null. Otherwise the default image is shown first and the 48×48 download replaces it
		/// unless the view was disposed meanwhile. A failure shows the default again.
		/// </summary>
		private async void LoadImageAsync(Action<ImageSource> setter, string imageId, string defaultImage)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(imageId))
				{
					setter(null);
					return;
				}

				setter(defaultImage);

				// The heights dont have any effect but the width seems to scale the image to stay cropped
				var img = await _geolocaWebClient.Value.GetImage(_cacheManager, imageId, 48, 48, Server.LifeToken);
				if (disposed)
					return;

				setter(img);
			}
			catch (Exception e)
			{
				setter(defaultImage);
				Messager.LogWarn("[MESSAGING]", $"Download image failed: {e}");
			}
		}

		/// <summary>
		/// Values from all changes in the update are flattened and passed to each connected
		/// component; errors are logged, not thrown back into the provider.
		/// </summary>
		private void VariablesProvider_ValueReceived(object sender, RealTimeValuesUpdatedArgs e)
		{
			try
			{
				foreach (var tile in ConnectedComponents)
					tile.UpdateVariables(e.Change.SelectMany(x => x.Values));
			}
			catch (Exception x)
			{
				Messager.LogError("[GARLATIA]", "Variables update error " + x.Message);
			}
		}

		private void OnVariablesRefreshError(Exception exc)
		{
			Messager.LogError("[GARLATIA]", "Variables update error " + exc.Message);
		}

		private async Task SubscribeToVariables()
		{
			// Distinct names ignoring case, with empty ones skipped, so a variable shared by
			// several components is requested once.
			List<string> vars = ConnectedComponents
				.SelectMany(t => t.ConnectedVariables.OfTypeOrNull<string>())
				.Where(v => !string.IsNullOrEmpty(v))
				.Distinct(StringComparer.CurrentCultureIgnoreCase)
				.ToList();

			if (vars.Count == 0)
				return;

			// One subscription covers all variables; a false result throws with the resource
			// message.
			if (!await _variablesProvider.AddSubscription(new VariableSubscription(Server)
			{
				VariableRequestParameters = new VariableRequestParameters(vars),
			}))
				throw new Exception(AppResources.ExceptionSubscriptionFailed);
		}

		private void UnsubscribeFromVariables()
		{
			// RemoveSubscriptions is started through SilentRun and not awaited.
			_variablesProvider?.RemoveSubscriptions().SilentRun();
		}

		#endregion

		#region IDisappearable implementations

		public void OnAppearing()
		{
			/* Unused */
		}

		public void OnDisappearing()
		{
			/* Unused */
		}

		/// <summary>
		/// Called by Initialize and Dispose. Unsubscribing comes first so no updates reach
		/// components being disposed; nulling the list makes the next InitComponents create
		/// everything again.
		/// </summary>
		public void Cleanup()
		{
			UnsubscribeFromVariables();

			BindableLayout.SetItemsSource(uiGrid, null);

			foreach (var item in _components.OfTypeOrNull<IDisposable>())
				item.Dispose();

			_components = null;
		}

		#endregion

		#region IDisposable implementations

		/// <summary>
		/// The disposed flag is set after cleanup; pending image loads and awaits check it and
		/// stop. The static theme event is detached, and the web client is disposed only if it was
		/// ever created, so it is not built just to be disposed.
		/// </summary>
		public void Dispose()
		{
			try
			{
				Cleanup();

				if (_variablesProvider != null)
				{
					_variablesProvider.ValueReceived -= VariablesProvider_ValueReceived;
					_variablesProvider?.Dispose();
				}

				// Dispose toolbaritems otherwise they continue existing after page is closed
				if (ParentPage != null)
				{
					foreach (var item in ToolbarItems.ToList())
					{
						ToolbarItems.Remove(item);
						ParentPage.ToolbarItems.Remove(item);
					}
				}

				disposed = true;

				AppHexColors.ThemeChanged -= AppHexColors_ThemeChanged;
				tabsView.Dispose();

				if (_geolocaWebClient.IsValueCreated)
					_geolocaWebClient.Value.Dispose();
			}
			catch (Exception e)
			{
				Messager.LogWarn("[MESSAGING]", "Mode UI: Dispose critical error: " + e.Message + " | " + e.StackTrace);
			}
		}

		#endregion

		#region Back Button

		/// <summary>
		/// Send last message with ExtraBack set, if there is any.
		/// </summary>
		public void SendCloseMessage()
		{
			try
			{
				// Takes the newest message by Date with a non-empty ExtraBackValue and sends that
				// value with its message id.
				var lastMessage = Messages?.Where(x => !String.IsNullOrEmpty(x?.ExtraBackValue)).OrderByDescending(x => x.Date).FirstOrDefault();
				if (lastMessage != null)
					Manager.AutoResponseCommand.Execute((lastMessage.ExtraBackValue, lastMessage.MessageID));
			}
			catch (Exception e)
			{
				Messager.LogError("[MESSAGING]", e);
			}
		}

		/// <summary>
		/// Send last message with ExtraBack set, if there is any, otherwise just return false.
		/// </summary>
		public bool CancelBackButton()
		{
			// Null Messages gives null, which counts as false; true means a close message was sent
			// in place of the normal back action.
			var cancel = Messages?.Any(x => !String.IsNullOrEmpty(x?.ExtraBackValue));
			if (cancel ?? false)
			{
				SendCloseMessage();
				return true;
			}

			return false;
		}

		#endregion
	}
}
