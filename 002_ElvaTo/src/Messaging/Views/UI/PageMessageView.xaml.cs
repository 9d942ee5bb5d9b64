/*
 * Shows one message's action or attachment as an icon or image and runs that action when tapped.
 * The constructor subscribes to the message's change events and starts InitializeAsync. For
 * non-file views, InitializeAsync runs the action at once. For file views, it may queue a download
 * and then wait for a DataFile change, which calls LoadImageSource. LoadImageSource builds a
 * stream image for photos and hands off to DisplayImage, which draws the placeholder or the image
 * under a lock. openButton_Clicked dispatches on ViewType, SendOpenMessage and SendCloseMessage
 * post auto-responses through Manager, and Dispose unhooks events and stops later redraws.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ElvaTo.Messaging.Pages;
using Messaging.Shared.ViewModels;
using Messaging.Shared.Models;
using Net.Shared.Property;
using ElvaTo.Helpers;
using Messaging.Shared.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.CustomControls;
using ElvaTo.Trend.Models;
using ElvaTo.WebServices.GeoServices.Models;
using ElvaTo.Garlatia;
using ElvaTo.Alarming.List.ViewModel;
using ElvaTo.Alarming.List.View;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using ElvaTo.Alarming.List.Dependencies;
using ElvaTo.Trend;
using ElvaTo.Trend.Page;
using ElvaTo.Models;
using System.IO;
using Newtonsoft.Json;
using ElvaTo.Resources;
using Image = Xamarin.Forms.Image;

namespace ElvaTo.Messaging.Views.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageMessageView : ContentView, IMessagingUIView, IDisposable, IDisappearable
    {
		/// <summary>
		/// Taken by DisplayImage so that clearing and setting sources from event handlers and async
		/// continuations never interleave.
		/// </summary>
		private object _imageLock = new object();
		/// <summary>
		/// Set whenever a page or external app is opened, so that OnAppearing sends the close
		/// auto-response exactly once on return.
		/// </summary>
		private bool openedLauncher;
		/// <summary>
		/// Re-entry guard: a second tap while the first handler is still awaiting is ignored. It is
		/// reset in the finally block.
		/// </summary>
		private bool clicking;
		/// <summary>
		/// Set by Dispose. DisplayImage and InitializeAsync check it so that no redraw touches the
		/// image view after it has been nulled.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// The loaded photo, or the warning icon after a failure. Null means DisplayImage shows a
		/// placeholder icon. It is disposed and replaced on every load.
		/// </summary>
		private ImageSource _extraImageSource;

		public ViewTypes ViewType { get; }
		public MessagesPageContext Manager { get; }
		public Message Message { get; }
		public TaldaTec Server { get; }
		public Cached<Color> ChatColor { get; set; }

		public string LocalTime => Message?.LocalTime;
		public string Title => Message?.ExtraTitle ?? Message?.Text;

        /// <summary>
        /// Builds only the XAML: Message, Manager and Server stay null, so openButton_Clicked
        /// returns at once.
        /// </summary>
        public PageMessageView()
        {
            InitializeComponent();
        }

        public PageMessageView(TaldaTec server, MessagesPageContext manager, Message message, ViewTypes viewType, Cached<Color> chatColor)
        {
			Messager.LogWarn("[FILEEEE]", "Open file page");
			Server = server;
            Message = message;
			// Subscribed before InitializeAsync starts, because a finished download arrives as a
			// DataFile change. Dispose removes both handlers.
			Message.PropertyChanged += Message_PropertyChanged;
			Message.IsPlaying.PropertyChanged += IsPlaying_PropertyChanged;
			ViewType = viewType;
            Manager = manager;
            ChatColor = chatColor;
			InitializeComponent();
			// The view is its own binding context, so the XAML binds to properties such as Title,
			// LocalTime and ChatColor.
			BindingContext = this;

			// Not awaited: the constructor returns before any download or image load finishes.
			InitializeAsync();
		}

		private async void InitializeAsync()
		{
			try
			{
				Messager.LogWarn("[FILEEEE]", $"Init answer: {this.Message}; DataFile={this.Message?.DataFile}; Error={this.Message?.Error}");
				this.progressView.IsVisible = ViewType == ViewTypes.File;
				this.iconView.IsVisible = ViewType != ViewTypes.File;

				// Non-file views run their action as soon as they are created, exactly as if
				// tapped.
				if (ViewType != ViewTypes.File)
                {
					openButton_Clicked(this, EventArgs.Empty);
				}
				else if (this.Message != null && this.Manager != null && this.Message.MediaType != MediaTypes.Text && this.Message.IsSent && string.IsNullOrEmpty(this.Message.DataFile))
                {
					// Reached only for a sent, non-text message that has no local file yet. After
					// queueing, the method returns without loading, because the image arrives
					// later through the DataFile change handler.
					Messager.LogWarn("[FILEEEE]", $"EnqueueDownload answer: IsDownloaded={this.Message.IsDownloaded}; DataFile={this.Message.DataFile}; IsDownloading={this.Message.IsDownloading.Value}");
					await this.Manager.EnqueueDownload(this.Message);
					Messager.LogWarn("[FILEEEE]", $"EnqueueDownload finished: IsDownloaded={this.Message?.IsDownloaded}; DataFile={this.Message?.DataFile}");
					return;
				}

				// Stops if Dispose ran while the method was awaiting.
				if (this.disposed)
					return;
				await LoadImageSource();
			}
			catch (Exception e)
			{
				Messager.LogError("[FILEEEE][MESSAGING]", e, "Unable to init AnswerMessage: " + e.StackTrace);
			}
		}

		private void IsPlaying_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			// Only the file view's audio icon depends on IsPlaying, so the redraw is limited to
			// that case.
			if (this.ViewType != ViewTypes.File)
				return;

			this.DisplayImage();
		}

		private async void Message_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var msg = sender as Message;
			if (msg != null && ViewType == ViewTypes.File)
			{
				// A DataFile change means the file path is now known, so the image is reloaded.
				if (e.PropertyName == nameof(Message.DataFile))
				{
					Messager.LogWarn("[FILEEEE]", $"DataFile changed: msg={msg} IsDownloaded={msg.IsDownloaded}; DataFile={msg.DataFile}; IsDownloading={msg.IsDownloading.Value}");
					await LoadImageSource();
				}
				// When Error changes on a message that is already downloaded, the tap action runs
				// again.
				if (e.PropertyName == nameof(Message.Error) && msg.IsDownloaded)
				{
					this.openButton_Clicked(this, EventArgs.Empty);
				}
			}
		}

		public async Task RefreshAsync()
		{
			Messager.LogTrace("[MESSAGING][FILEEEE]", $"Refresh Server={Server?.Host} ({Server?.Id}) ViewType={ViewType} MessageID={Message?.MessageID}");

			// Yields so the method completes asynchronously. Apart from logging, it has no other
			// work.
			await Task.Yield();
		}

		public void UpdateChat(Chat chat)
		{
			// Asks the cached colour to recompute its value.
			ChatColor?.UpdateCache();
		}

		private void ClearImage()
		{
			this.iconView.Source = null;
			// Null-conditional, because Dispose nulls the image view.
			this.fileAnswerImageView?.Clear();
			Messager.LogWarn("[FILEEEE]", "clear images");
		}

		private async Task LoadImageSource()
		{
			(this._extraImageSource as IDisposable)?.Dispose();
			// Clearing and redrawing first shows the placeholder while a new image loads.
			this._extraImageSource = null;
			this.DisplayImage();

			if (this.ViewType != ViewTypes.File)
				return;

			try
			{
				// Only photos get a real image. Other media keep the placeholder icon drawn above.
				if (Message.MediaType != MediaTypes.Photo)
					return;

				Messager.LogWarn("[FILEEEE]", $"load answer source: {this.Message.DataFile}");
				this._extraImageSource = await LoadDataAsImage(Message.DataFile);
				
				Messager.LogWarn("[FILEEEE]", $"loaded answer source: {this._extraImageSource}");
			}
			catch (Exception e)
			{
				// On failure, a warning icon becomes the image source, so DisplayImage shows it
				// instead of the placeholder.
				this._extraImageSource = ImageHelper.FromFFEmbeddedResource("ElvaTo.Resources.warning.png", null);
				Messager.LogWarn("[FILEEEE]", $"error source: {this._extraImageSource}");
				Messager.LogWarn("[MESSAGING]", $"Download image failed: {e}");
			}

			// The second redraw shows the loaded image, the warning, or the placeholder if the
			// loader returned null.
			this.DisplayImage();
		}

		private async Task<ImageSource> LoadDataAsImage(string file)
		{
			// An empty path or a missing file service gives null, which leads to the placeholder.
			if (string.IsNullOrEmpty(file))
				return null;

			var fs = Kernel.Get<IFileService>(false);
			if (fs == null)
				return null;
			await Task.Yield();

			// The stream is opened lazily, each time the image source requests it. Key is the file
			// path.
			return new ElvaTo.Helpers.CustomStreamImageSource()
			{
				Key = file,
				Stream = token => Task.FromResult((Stream)fs.OpenReadFile(file))
			};
		}

		private void DisplayImage()
		{
			if (this.disposed)
				return;
			lock (this._imageLock)
			{
				// Clearing first ensures an old source never stays visible beside the new one.
				this.ClearImage();
				if (this._extraImageSource == null)
				{
					// Placeholders are centred at a fixed height of 100.
					this.fileAnswerImageView.VerticalOptions = LayoutOptions.Center;
					this.fileAnswerImageView.HeightRequest = 100;
					switch (this.ViewType)
					{
						case ViewTypes.Url:
							this.iconView.Source = "WEB.png";
							break;
						case ViewTypes.Dial:
							this.iconView.Source = "Phone.png";
							break;
						case ViewTypes.Sms:
							this.iconView.Source = "PhoneSMS.png";
							break;
						case ViewTypes.Trend:
							this.iconView.Source = "ActionShowTrend.png";
							break;
						case ViewTypes.Alarms:
							this.iconView.Source = "ActionShowAlarms.png";
							break;
						case ViewTypes.QRInput:
							this.iconView.Source = "qrscanner.png";
							break;
						// File views and any unlisted view type show a media-type icon.
						// SetOnAppTheme picks the light or dark variant from the app theme.
						case ViewTypes.File:
						default:
							this.iconView.Source = null;
							switch (this.Message.MediaType)
							{
								case MediaTypes.Text:
									this.fileAnswerImageView?.Clear();
									break;
								case MediaTypes.Audio:
									// The audio icon is shorter, at 50. Play or pause is chosen
									// from IsPlaying, which is why IsPlaying_PropertyChanged
									// redraws.
									this.fileAnswerImageView.HeightRequest = 50;
									this.fileAnswerImageView?.SetOnAppTheme(DrabeLia.EmbeddedSourceProperty,
											this.Message.IsPlaying.Value
												? "ElvaTo.Resources.audio_pause.png"
												: "ElvaTo.Resources.audio_play.png",
											this.Message.IsPlaying.Value
												? "ElvaTo.Resources.audio_pause_dark.png"
												: "ElvaTo.Resources.audio_play_dark.png"); 
									break;
								case MediaTypes.Photo:
									this.fileAnswerImageView?.SetOnAppTheme(DrabeLia.EmbeddedSourceProperty, "ElvaTo.Resources.camera.png", "ElvaTo.Resources.camera_dark.png"); break;
								case MediaTypes.Video:
									this.fileAnswerImageView?.SetOnAppTheme(DrabeLia.EmbeddedSourceProperty, "ElvaTo.Resources.video.png", "ElvaTo.Resources.video_dark.png"); break;
								default:
									this.fileAnswerImageView?.SetOnAppTheme(DrabeLia.EmbeddedSourceProperty, "ElvaTo.Resources.attachment.png", "ElvaTo.Resources.attachment_dark.png"); break;
							}
							break;
					}
					Messager.LogWarn("[FILEEEE]", $"Show answer placeholder...");
				}
				else
				{
					this.fileAnswerImageView.VerticalOptions = LayoutOptions.Fill;
					// Setting -1 drops the fixed placeholder height so the image can size itself.
					// It is changed only when a positive height is set.
					if (this.fileAnswerImageView.HeightRequest > 0)
						this.fileAnswerImageView.HeightRequest = -1;
					this.fileAnswerImageView.Source = this._extraImageSource;
					this.iconView.Source = null;
					Messager.LogWarn("[FILEEEE]", $"Show answer source: {this._extraImageSource}");
				}
				this.fileAnswerImageView.Aspect = Aspect.AspectFit;
			}
		}

		/* IDisappearable */
		public void OnAppearing()
		{
			Messager.LogWarn("[FILEEEE]", "OnAppearing");
			this.DisplayImage();
			// Returning from a launched page or app sends the close auto-response once.
			if (openedLauncher)
			{
				openedLauncher = false;
				SendCloseMessage();
			}
		}
		
		public void OnDisappearing()
		{
			Messager.LogWarn("[FILEEEE]", "OnDisappearing");
			// The image is released while the view is hidden. DisplayImage in OnAppearing restores
			// it.
			this.ClearImage();
		}

		/* IDisposable */
		public void Dispose()
		{
			// Set first so that any redraw from a pending continuation returns early.
			disposed = true;
			if (Message != null)
			{
				Message.PropertyChanged -= Message_PropertyChanged;
				Message.IsPlaying.PropertyChanged -= IsPlaying_PropertyChanged;
			}
			if (this.fileAnswerImageView != null)
            {
				this.fileAnswerImageView.Dispose();
				// Nulled so that ClearImage's null-conditional call skips it.
				this.fileAnswerImageView = null;
			}

			this.iconView.Source = null;

			(this._extraImageSource as IDisposable)?.Dispose();
			this._extraImageSource = null;
		}

		private async void openButton_Clicked(object sender, EventArgs e)
        {
			// Needs both a message and a manager, and ignores taps while a previous one is
			// running.
			if (this.Message == null || this.Manager == null || this.clicking)
				return;

			try
            {
				clicking = true;
				Messager.LogWarn("[FILEEEE]", $"Message opened {this.Message.Text}; Media={this.Message.MediaType} DataFile={this.Message.DataFile} IsDownloaded={this.Message.IsDownloaded} IsDownloading={this.Message.IsDownloading} Error={this.Message.Error}");

				switch (this.ViewType)
				{
					case ViewTypes.Url:
						var link = Message.Text;

						if (string.IsNullOrWhiteSpace(link))
							await Messager.ToastAsync(AppResources.ExceptionEmptyUrl);
						else
						{
							var url = link.StartsWith("/") ? new Uri(new Uri(Server.Hostname), link) : new Uri(link, UriKind.RelativeOrAbsolute);
							if (!url.IsAbsoluteUri)
								url = new Uri(string.Format("https://{0}", url));

							// An http or https URL whose path has no file extension opens the
							// in-app page with the message headers. Everything else goes to the
							// system launcher.
							if ((string.Equals(url.Scheme, Uri.UriSchemeHttp, StringComparison.CurrentCultureIgnoreCase)
								|| string.Equals(url.Scheme, Uri.UriSchemeHttps, StringComparison.CurrentCultureIgnoreCase))
								&& string.IsNullOrWhiteSpace(Path.GetExtension(url.AbsolutePath)))
							{
								await Navigation.PushAsync(new ElvaTo.Pages.BrareTro.BrareTroPage(url, this.Message.Headers));
								openedLauncher = true;
								SendOpenMessage();
							}
							else
                            {
								await Launcher.OpenAsync(url);
								openedLauncher = true;
								SendOpenMessage();
							}
						}
						break;
					case ViewTypes.Dial:
						Xamarin.Essentials.PhoneDialer.Open(Message.Text);
						openedLauncher = true;
						SendOpenMessage();
						break;
					case ViewTypes.Sms:
						// Recipients come from the "recipients" extra, split on ';'. The result is
						// null when that extra is absent.
						var recipients = Extras.GetString(Message.CompiledExtra, "recipients")?.Split(';');
						var message = new SmsMessage(Message.Text, recipients);
						Sms.ComposeAsync(message);
						openedLauncher = true;
						SendOpenMessage();
						break;
					case ViewTypes.QRInput:
						if (!await QRScannerPage.CheckScanAllowed())
							break;
						var qrpage = new QRScannerPage()
						{
							ExpectedResult = QRScannerPage.QRExpectedResults.Custom
						};
						// Forwards the scanned result as a reply via SendMessage. This branch
						// never sets openedLauncher, so no close response follows.
						void eqr(object s, string args)
						{
							SendMessage(qrpage.Result);
						}
						qrpage.Scanned += eqr;
						await Navigation.PushAsync(qrpage);
						break;
					case ViewTypes.Trend:
						var trendModel = new TrendPlotModel(true);
						var trendView = new TrendContentPage(trendModel);

						await Navigation.PushAsync(trendView);
						openedLauncher = true;
						SendOpenMessage();
						// The variables are loaded after the page is pushed, each one converted
						// against this Server.
						trendModel.Initialize(Message.Variables.Select(x => ToTrendVariable(x)));
						trendModel = null;
						break;
					case ViewTypes.Alarms:
						// The "events" extra must deserialize to filters. A null result throws,
						// and the outer catch passes the exception to Messager.Error.
						var queryParams = JsonConvert.DeserializeObject<AlarmRequestParameters>(Extras.GetElement(Message.CompiledExtra, "events")) ?? throw new Exception("Unable to parse alarm filters");
						queryParams.Branch = Extras.GetString(Message.CompiledExtra, "branch");

						var al = new AlarmListProvider(Server, queryParams);
						var vm = new AlarmListViewModel(al);

						await Navigation.PushAsync(new AlarmListPage(vm));
						openedLauncher = true;
						SendOpenMessage();
						await vm.InitializeAsync(this.Navigation);
						vm = null;
						break;
					default:
						// Text messages do nothing. A true result from EnqueueDownload ends the
						// tap there; otherwise the downloaded file is opened.
						if (Message.MediaType == MediaTypes.Text)
						{
							break;
						}
						else if (await this.Manager.EnqueueDownload(this.Message))
                        {
							break;
						}
						else
                        {
							try
							{
								// Clears the previous error before retrying. A failure below sets
								// a formatted error, which raises the Error change handler.
								Message.Error = null;

								switch (Message.MediaType)
								{
									case MediaTypes.Text:
										break;
									case MediaTypes.Audio:
										// Decided before the toggle: starting playback sends the
										// open response, stopping sends the close response.
										if (!Message.IsPlaying.Value)
											SendOpenMessage();
										else
											SendCloseMessage();
										this.Manager?.TogglePlayAudio(Message);
										break;
									case MediaTypes.Photo:
										await Navigation.PushAsync(new PhotoPage(Message.DataFile));
										openedLauncher = true;
										SendOpenMessage();
										break;
									default:
										// A missing viewer service and a false result both throw,
										// and both end up as Message.Error.
										var openerResult = await (DependencyService.Get<IMediaViewer>() ?? throw new NotImplementedException("IMediaViewer")).OpenMedia(Message.DataFile, Message.MediaType);
										if (!openerResult)
											throw new Exception(AppResources.ExceptionCannotOpenMessage);
										openedLauncher = true;
										SendOpenMessage();
										break;
								}
							}
							catch (Exception ex)
							{
								Message.Error = string.Format(AppResources.ExceptionCannotOpenMessageReason, ex.Message);
							}
						}

						break;
				}
            }
			catch (Exception exc)
            {
				Messager.Error(exc);
            }
			finally
            {
				// Always reset so that later taps still work after an exception.
				clicking = false;
            }
		}

        public void SendMessage(string text)
        {
            try
            {
                if (!String.IsNullOrEmpty(text))
				{
					// The reply text is paired with the message ID as the command parameter.
					var data = (text, Message.MessageID);
					Manager.AutoResponseCommand.Execute(data);
				}
			}
			catch (Exception e)
            {
				Messager.LogError("[MESSAGING]", e, null);
			}
        }

		public void SendOpenMessage()
		{
			try
			{
				// The open auto-response is sent only when ExtraValue is set. Failures are logged,
				// not rethrown.
				if (!String.IsNullOrEmpty(Message.ExtraValue))
				{
					var data = (Message.ExtraValue, Message.MessageID);
					this.Manager.AutoResponseCommand.Execute(data);
				}
			}
			catch (Exception e)
            {
				Messager.LogError("[MESSAGING]", e, null);
			}
		}

		public void SendCloseMessage()
		{
			try
			{
				// The close response uses ExtraBackValue, with the same tuple shape as the open
				// response.
				if (!string.IsNullOrEmpty(Message.ExtraBackValue))
				{
					var data = (Message.ExtraBackValue, Message.MessageID);
					this.Manager.AutoResponseCommand.Execute(data);
				}
			}
			catch (Exception e)
			{
				Messager.LogError("[MESSAGING]", e, null);
			}
		}

		public bool CancelBackButton()
		{
			// Returns true after sending the close response when ExtraBackValue is set, and false
			// otherwise.
			if (!string.IsNullOrEmpty(this.Message?.ExtraBackValue))
			{
				this.SendCloseMessage();
				return true;
			}
			return false;
		}

		private TrendVariable ToTrendVariable(VarConf x) => TrendVariable.FromVarConf(x, this.Server);
	}

}
