/*
 * Renders one chat message and, while that message has no answer yet, builds the reply controls
 * that match its view type. The main constructor stores the server, manager and message and
 * subscribes to the manager's NewMessages event. It then looks up any existing answer, builds the
 * question controls and starts loading the message's extra image. When a new message refers to
 * this one, the answer is fetched again on the main thread and the AnswerMessage, LocalTime and
 * Title bindings are raised. Image and control work is queued onto the main thread. Dispose sets a
 * flag that queued image work checks, detaches from the manager and releases the image source.
 */
using Messaging.Shared.Helpers;
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using Net.Shared.Property;
using SignaturePad.Forms;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Helpers;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextMessageView : ContentView, IMessagingUIView, IDisposable, IDisappearable
    {
        bool clicking;

        public ViewTypes ViewType { get; }
        public MessagesPageContext Manager { get; }
        public Message Message { get; }
        /// <summary>
        /// Set only by InitAnswerViews, to the first answer the manager returns. While it is
        /// non-null, the question controls are not built, the image load returns early and the
        /// image is not shown.
        /// </summary>
        public Message AnswerMessage { get; private set; }
        public TaldaTec Server { get; }

		/// <summary>
		/// Each file-response button binds its background to the Value of the Cached instance held
		/// here when the button was created, so replacing this object later does not recolour
		/// existing buttons.
		/// </summary>
		public Cached<Color> ChatColor { get; set; }

        /// <summary>
        /// Prefers the answer over the original message, so the shown time switches to the answer's
        /// time once one exists; it is null when both are null.
        /// </summary>
        public string LocalTime => (AnswerMessage ?? Message)?.LocalTime;
		/// <summary>
		/// Falls back to Text only when ExtraTitle is null, not when it is empty. For example, an
		/// answer with a null ExtraTitle and Text "Yes" shows "Yes".
		/// </summary>
		public string Title => (AnswerMessage ?? Message)?.ExtraTitle ?? (AnswerMessage ?? Message)?.Text;

		/// <summary>
		/// Builds only the XAML tree: there is no manager subscription, no binding context, no
		/// reply controls and no image load.
		/// </summary>
		public TextMessageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Fill and then Center makes a real property change even when the value was
        /// already Center, which makes the picker lay out again and re-centre around its new text
        /// width. The event args are not read, so the constructor can pass null.
        /// </summary>
        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
		{
			try
			{
				if (sender is DatePicker c && !disposed)
				{
                    c.HorizontalOptions = LayoutOptions.Fill;
                    c.HorizontalOptions = LayoutOptions.Center;
				}
			}
			catch { }
		}

		/// <summary>
		/// Only a Time change triggers the toggle. The PropertyChanged raised by the
		/// HorizontalOptions toggle itself is filtered out by the name check, so the handler cannot
		/// loop on itself.
		/// </summary>
		private void timePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
			try
			{
				if (sender is TimePicker c && !disposed && e.PropertyName == nameof(TimePicker.Time))
				{
                    c.HorizontalOptions = LayoutOptions.Fill;
                    c.HorizontalOptions = LayoutOptions.Center;
				}
			}
			catch { }
		}

		/// <summary>
		/// Does no work beyond yielding, so callers get a task that finishes asynchronously without
		/// any state change.
		/// </summary>
		public async Task RefreshAsync()
        {
            await Task.Yield();
        }

        /// <summary>
        /// The chat argument is ignored; refreshing the cached colour lets buttons bound to
        /// ChatColor.Value pick up a new colour.
        /// </summary>
        public void UpdateChat(Chat chat)
        {
            ChatColor?.UpdateCache();
        }

        /// <summary>
        /// The order of steps matters. The fields are set before InitializeComponent, and
        /// BindingContext is set to this so that the XAML bindings resolve against these
        /// properties. The answer is looked up before the question views, because InitQuestionViews
        /// returns early once AnswerMessage is set. Manager is used directly, so a null manager
        /// throws here.
        /// </summary>
        public TextMessageView(ImageCacheManager cacheManager, TaldaTec server, MessagesPageContext manager, Message message, ViewTypes viewType)
        {
            _cacheManager = cacheManager;
            Messager.LogWarn("[QQQQQ]", "Open page");
            Server = server;
            Message = message;
            ViewType = viewType;
            Manager = manager;
            // Removed again in Dispose; without that, the manager would keep calling back into a
            // disposed view.
            Manager.NewMessages += Manager_NewMessages;

            InitializeComponent();

            BindingContext = this;

            // The handlers only run on later changes, so they are called once here to centre the
            // pickers for their initial values.
            DatePicker_DateSelected(datePicker, null);
            DatePicker_DateSelected(datePicker2, null);

            timePicker_PropertyChanged(timePicker, new System.ComponentModel.PropertyChangedEventArgs(nameof(TimePicker.Time)));
            timePicker_PropertyChanged(timePicker2, new System.ComponentModel.PropertyChangedEventArgs(nameof(TimePicker.Time)));

            InitAnswerViews();
            InitQuestionViews();

            // LoadImageSource is async void, so the constructor returns before the image has
            // loaded.
            LoadImageSource();
        }

        /// <summary>
        /// Reacts only when the batch contains a reply whose ReferenceID equals this MessageID.
        /// Only the answer-related properties are refreshed; the question controls and the image
        /// are not rebuilt here.
        /// </summary>
        private void Manager_NewMessages(object sender, List<Message> e)
        {
            if (Message != null && e.Any(x => x.ReferenceID == Message.MessageID))
                Device.BeginInvokeOnMainThread(() =>
                {
                    InitAnswerViews();
                });
        }

        /// <summary>
        /// A null manager or an empty answer list leaves AnswerMessage null. The finally block
        /// raises the three property changes even after an exception, so the bindings still reflect
        /// the current state.
        /// </summary>
        private void InitAnswerViews()
        {
            try
            {
                AnswerMessage = Manager?.GetAnswers(Message?.MessageID)?.FirstOrDefault();
                Messager.LogWarn("[QQQQQ]", $"Init answer: {AnswerMessage}; DataFile={AnswerMessage?.DataFile}; Error={AnswerMessage?.Error}");
            }
            catch(Exception ex)
            {
                Messager.LogError("[QQQQQ][MESSAGING]", ex, $"Unable to init AnswerMessage: {ex.StackTrace}");
            }
            finally
            {
                OnPropertyChanged(nameof(AnswerMessage));
                OnPropertyChanged(nameof(LocalTime));
                OnPropertyChanged(nameof(Title));
            }
        }
        
        /// <summary>
        /// Any property change, whatever its name, queues a redraw of the image.
        /// </summary>
        void IsPlaying_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DisplayImage();
        }

        /// <summary>
        /// Only a DataFile change on a Message sender reloads the image source; every other
        /// property change is ignored.
        /// </summary>
        void AnswerMessage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(sender is Message m && e.PropertyName == nameof(Message.DataFile))
            {
                Messager.LogWarn("[QQQQQ]", $"DataFile changed: msg={m} IsDownloaded={m.IsDownloaded}; DataFile={m.DataFile}; IsDownloading={m.IsDownloading.Value}");
                LoadImageSource();
            }
        }

        

        /// <summary>
        /// Clears the panel before adding buttons, so a repeated call does not duplicate controls.
        /// Each value function returns the reply value paired with this MessageID. A function that
        /// throws carries a localized validation message instead of a reply.
        /// </summary>
        void InitQuestionViews()
        {
            if (Message == null || Manager == null || AnswerMessage != null)
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Don't do anything if it was deleted
                    if (Message == null)
                        return;

                    AutoResponseButtonsPanel.Children.Clear();

                    var hasAccess = Manager.HasAccess(PermissionLevels.Write);
                    // answer and fileAnswer hold the last submitted text or file and the message
                    // it answered, so a matching ID means this question already has a reply from
                    // this view.
                    var alreadyActDone = (answer != null && answer.Value.Item2 == Message.MessageID) || 
                                          (fileAnswer != null && fileAnswer.Value.Item2 == Message.MessageID);
                    var acceptable = hasAccess && 
                                     !alreadyActDone &&
                                     Manager.IsAnswerAllowed(Message.MessageID);

                    switch (ViewType)
                    {
                        case ViewTypes.Buttons:
                            foreach (var item in Manager.MessageExtraButtons(Message))
                                AddAutoResponseButton(() => (item, Message.MessageID), item, acceptable || item == answer?.Item1);
                            break;

                        case ViewTypes.TextInput:
                            // A null or empty entry throws with the not-null message instead of
                            // sending.
                            AddAutoResponseButton(() => !string.IsNullOrEmpty(entryText.Text) ?
                                                                                (entryText.Text, Message.MessageID)
                                                                                : throw new Exception(string.Format(AppResources.ExceptionNotNull, AppResources.LabelValue)), AppResources.ButtonSend, acceptable);
                            break;

                        case ViewTypes.NumericInput:
                            // The number of digits defaults to 0. For example, digits=2 gives
                            // format "F2" and increment 0.01, and bounds 5 and 10 show labels
                            // "5.00" and "10.00". If either bound is NaN, the slider and both
                            // labels are hidden.
                            minimum = Message.CompiledExtra.GetDouble("min");
                            maximum = Message.CompiledExtra.GetDouble("max");
                            int digits = Message.CompiledExtra.GetInt("digits", 0);
                            format = $"F{digits}";
                            increment = 1 / Math.Pow(10, digits);
                            var isValidRange = !double.IsNaN(minimum) && !double.IsNaN(maximum);
                            minLabel.IsVisible = isValidRange;
                            maxLabel.IsVisible = isValidRange;
                            svSlider.IsVisible = isValidRange;
                            // Reset to NaN so that Send demands a freshly chosen value for each
                            // build.
                            valueToSet = double.NaN;
                            if (isValidRange)
                            {
                                minLabel.Text = minimum.ToString(format, CultureInfo.InvariantCulture);
                                maxLabel.Text = maximum.ToString(format, CultureInfo.InvariantCulture);
                                // Maximum is set before Minimum because Slider rejects a Minimum
                                // that is not below the current Maximum. The default 0..1 range
                                // would reject, for example, a minimum of 5. A maximum not above
                                // the current Minimum needs Minimum lowered first.
                                if (maximum <= svSlider.Minimum)
                                    svSlider.Minimum = minimum;
                                svSlider.Maximum = maximum;
                                svSlider.Minimum = minimum;
                            }
                            // Runs after the bounds and valueToSet are set, so both refreshes see
                            // the new range.
                            RefreshSlider();
                            RefreshText();
                            // With bounds 5 and 10 and format F1, a value of 7.5 sends "7.5", 12
                            // throws the out-of-range message, and NaN throws the not-null
                            // message. The range is checked on the raw value before formatting.
                            AddAutoResponseButton(() =>
                            {
                                if (!double.IsNaN(valueToSet))
                                {
                                    if (valueToSet >= minimum && valueToSet <= maximum)
                                        return (valueToSet.ToString(format, CultureInfo.InvariantCulture), Message.MessageID);
                                    else
                                        throw new Exception(string.Format(AppResources.LabelRegisterOutOfRange, minimum, maximum));
                                }
                                else
                                    throw new Exception(string.Format(AppResources.ExceptionNotNull, AppResources.LabelValue));
                            }, AppResources.ButtonSend, acceptable);
                            break;

                        case ViewTypes.PhotoInput:

                            AddAsyncFileAutoResponseButton(async () =>
                            {
                                var t = await MediaHelper.TakePhotoAsync();

                                return (t, Message.MessageID);
                            }, AppResources.LabelTakePhoto, acceptable);

                            AddAsyncFileAutoResponseButton(async () =>
                            {
                                var t = await MediaHelper.PickPhotoAsync();

                                return (t, Message.MessageID);
                            }, AppResources.LabelPickPhoto, acceptable);
                            break;
                        case ViewTypes.VideoInput:

                            AddAsyncFileAutoResponseButton(async () =>
                            {
                                var t = await MediaHelper.TakeVideoAsync();

                                return (t, Message.MessageID);
                            }, AppResources.LabelTakeVideo, acceptable);

                            AddAsyncFileAutoResponseButton(async () =>
                            {
                                var t = await MediaHelper.PickVideoAsync();

                                return (t, Message.MessageID);
                            }, AppResources.LabelPickVideo, acceptable);
                            break;

                        case ViewTypes.AudioInput:

                            // Each of the three buttons binds IsVisible to the manager's
                            // CanRecord, CanCancel or CanSend Value, so only the buttons for the
                            // current recording state are shown.
                            var recordButton = AddButton(AppResources.LabelStartRecording, acceptable);
                            recordButton.Command = Manager.RecordCommand;
                            recordButton.SetBinding(IsVisibleProperty, new Binding(nameof(Manager.CanRecord) + ".Value")
                            {
                                Source = Manager,
                            });

                            var cancelButton = AddButton(AppResources.ButtonCancel, acceptable);
                            cancelButton.Command = Manager.CancelCommand;
                            cancelButton.SetBinding(IsVisibleProperty, new Binding(nameof(Manager.CanCancel) + ".Value")
                            {
                                Source = Manager,
                            });

                            // Yields a null result when the manager holds no attachment, rather
                            // than throwing; the returned button is kept so that its visibility
                            // can be bound.
                            var additionalButton = AddAsyncFileAutoResponseButton(() =>
                            {
                                (MediaFile, Guid)? t;
                                if (Manager.Attachment != null)
                                    t = (Manager.Attachment.Value, Message.MessageID);
                                else
                                    t = null;
                                return Task.FromResult(t);
                            }, AppResources.ButtonSend, acceptable);
                            additionalButton.SetBinding(IsVisibleProperty, new Binding(nameof(Manager.CanSend) + ".Value")
                            {
                                Source = Manager,
                            });

                            break;

                        case ViewTypes.DateInput:
                            AddAutoResponseButton(() =>
                            {
                                // The default DateTime counts as no value. Otherwise the date is
                                // sent as a two-digit day, a two-digit month and a four-digit
                                // year, separated by slashes.
                                return datePicker.Date == default ? throw new Exception(string.Format(AppResources.ExceptionNotNull, AppResources.LabelValue))
                                                                    : (datePicker.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), Message.MessageID);
                            }, AppResources.ButtonSend, acceptable);
                            break;

                        case ViewTypes.TimeInput:
                            AddAutoResponseButton(() =>
                            {
                                // The colon is escaped because custom TimeSpan formats treat it as
                                // a literal that needs escaping. For example, 9 h 5 min becomes
                                // "09:05".
                                return (timePicker.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture), Message.MessageID);
                            }, AppResources.ButtonSend, acceptable);
                            break;

                        case ViewTypes.DateTimeInput:
                            AddAutoResponseButton(() =>
                            {
                                // Adds the second time picker's TimeSpan to the second date and
                                // uses a 24-hour clock, so 14:30 keeps "14:30" after the date
                                // part.
                                return datePicker2.Date == default ? throw new Exception(string.Format(AppResources.ExceptionNotNull, AppResources.LabelValue))
                                                                    : (datePicker2.Date.Add(timePicker2.Time).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture), Message.MessageID);
                            }, AppResources.ButtonSend, acceptable);
                            break;

                        case ViewTypes.Combo:
                            comboPicker.ItemsSource = Manager.MessageExtraButtons(Message);
                            AddAutoResponseButton(() =>
                            {
                                // With no string selected, it returns the default tuple (null,
                                // Guid.Empty) instead of throwing.
                                return comboPicker.SelectedItem is string s ? (s, Message.MessageID) : default((string, Guid));
                            }, AppResources.ButtonSend, acceptable);
                            break;


                        case ViewTypes.SignatureInput:

                            AddAsyncFileAutoResponseButton(async () =>
                            {
                                // When Server is null, the default token is used. A null signature
                                // image yields a null result, so nothing is attached.
                                var t = await GetSignatureImage(Server?.LifeToken ?? default);

                                return (t == null) ? ((MediaFile, Guid)?)null : (t, Message.MessageID);
                            }, AppResources.ButtonSend, acceptable);

                            break;
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the building of any remaining controls in this pass; only
                    // its message is passed on.
                    Messager.Error(ex.Message);
                }
            });
        }

        private void ImageView_SizeChanged(object sender, EventArgs e)
        {
            // Ignores senders that are not DrabeLia.
            if (!(sender is DrabeLia i))
                return;

            // Only when no height has been requested (a negative HeightRequest) and the rendered
            // height is below 128 is a height requested: 50 becomes 128 and 100 becomes 200. After
            // that HeightRequest is non-negative, so later size changes leave it alone.
            if (i.HeightRequest < 0 && i.Height < 128)
                i.HeightRequest = Math.Max(128, i.Height * 2);

            Messager.LogWarn("[QQQQQ]", $"Size updated: {i.Source}; visible={i.IsVisible}; hr={i.HeightRequest}; h={i.Height}");
        }

        void ClearImage()
        {
            imageView?.Clear();
        }

        /// <summary>
        /// Releases the previous source and clears the image before loading. The early returns for
        /// an answered message or an empty ExtraImage skip the final display, but the first
        /// DisplayImage has already cleared the view. A failed download falls back to an embedded
        /// warning image.
        /// </summary>
        async void LoadImageSource()
        {
            (_extraImageSource as IDisposable)?.Dispose();
            _extraImageSource = null;
            DisplayImage();
            try
            {
                if (AnswerMessage != null)
                    return;

                if (!String.IsNullOrEmpty(Message?.ExtraImage))
                {
                    Messager.LogWarn("[QQQQQ]", "load source: " + Message.ExtraImage);
                    var geolocationWebClient = new GeoLocationWebClient(Server.Authenticator, Server.RegistryService);
                    // Requests the image at 1024 by 1024 through the cache manager and the
                    // server's lifetime token, or the default token if Server is null.
                    _extraImageSource = await geolocationWebClient.GetImage(_cacheManager, Message.ExtraImage, 1024, 1024, Server?.LifeToken ?? default, null);
                    Messager.LogWarn("[QQQQQ]", $"loaded source: {_extraImageSource}");
                }
                else
                {
                    Messager.LogWarn("[QQQQQ]", $"empty source: {_extraImageSource}");
                    return;
                }
            }
            catch (Exception e)
            {
                _extraImageSource = ImageHelper.FromFFEmbeddedResource("ElvaTo.Resources.warning.png");
                Messager.LogWarn("[QQQQQ]", $"error source: {_extraImageSource}");
                Messager.LogWarn("[MESSAGING]", $"Download image failed: {e}");
            }

            DisplayImage();
        }

        /// <summary>
        /// Returns null for an empty path or when no file service resolves. Otherwise the source is
        /// keyed by the path and opens the file again each time its stream is requested.
        /// </summary>
        private async Task<ImageSource> LoadDataAsImage(string file)
        {
            if (string.IsNullOrEmpty(file))
                return null;

            var fs = Kernel.Get<IFileService>(false);
            if (fs == null)
                return null;

            await Task.Yield();

            return new CustomStreamImageSource
            {
                Key = file,
                Stream = token => Task.FromResult(fs.OpenReadFile(file))
            };
        }

        /// <summary>
        /// Queued on the main thread and skipped once the view is disposed. The image is always
        /// cleared first, and the extra image is shown only while there is no answer, hidden when
        /// its source is null.
        /// </summary>
        void DisplayImage()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (disposed)
                    return;

                ClearImage();

                if (AnswerMessage == null)
                {
                    imageView.Source = _extraImageSource;
                    imageView.Aspect = Aspect.AspectFit;
                    imageView.IsVisible = imageView.Source != null;
                }
            });
        }


        /// <summary>
        /// Unfocusing every picker closes any open picker popup before the view goes away.
        /// </summary>
        public void ClearPopups()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                datePicker.Unfocus();
                timePicker.Unfocus();
                datePicker2.Unfocus();
                timePicker2.Unfocus();
                comboPicker.Unfocus();
            });
        }

        public void OnAppearing()
        {
        }

        public void OnDisappearing()
        {
            ClearPopups();
        }

        /// <summary>
        /// Set by Dispose and checked by queued main-thread work, which may run after disposal.
        /// </summary>
        bool disposed;
        ImageSource _extraImageSource;
		ImageCacheManager _cacheManager;
        (string Text, Guid QueryId)? answer;
        (MediaFile, Guid)? fileAnswer;
        private bool changingSlider;
        private bool changingText;
        string format;
        /// <summary>
        /// Bounds, step and pending value for numeric input; valueToSet stays NaN until a value is
        /// chosen.
        /// </summary>
        public double minimum, maximum, increment, valueToSet;

        public void Dispose()
        {
            // The flag is set first so that image work still in the main-thread queue returns
            // without touching the released source.
            disposed = true;
            ClearPopups();
            if (Manager != null)
                Manager.NewMessages -= Manager_NewMessages;
            (_extraImageSource as IDisposable)?.Dispose();
            _extraImageSource = null;
        }

        /// <summary>
        /// Records the file together with its message ID for the already-answered check, and passes
        /// only the media file to the manager; null clears both.
        /// </summary>
        private void SetAttachment((MediaFile, Guid)? file)
        {
            fileAnswer = file;

            Manager?.SetAttachment(file?.Item1);
        }

        /// <summary>
        /// The value function is stored as CommandParameter for the click handler. Disabled buttons
        /// are dimmed to 0.3 opacity. The button is returned so callers can add more bindings, as
        /// the audio send button does.
        /// </summary>
        private Button AddAsyncFileAutoResponseButton(Func<Task<(MediaFile, Guid)?>> valueFunc, string buttonText, bool enabled)
        {
            var b = new Button
            {
                FontSize = 18,
                Text = buttonText,
                TextColor = Color.White,
                CommandParameter = valueFunc,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Opacity = enabled ? 1.0 : 0.3,
                IsEnabled = enabled
            };
            b.SetBinding(BackgroundColorProperty, new Binding("Value", source: ChatColor));
            b.Clicked += BackButton_Attachment_Clicked;

            AutoResponseButtonsPanel.Children.Add(b);

            return b;
        }
    }
}
