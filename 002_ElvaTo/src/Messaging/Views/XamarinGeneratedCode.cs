namespace ElvaTo.Messaging.Views {
    
    
    public partial class AttachmentMessageCell : ElvaTo.Messaging.Views.MessageCellBase {
        
        public AttachmentMessageCell() {
            this.InitializeComponent();
        }
        
        protected override void OnBindingContextChanged() {
            try {
                this.imageView.Clear();
                global::Messaging.Shared.Models.Message msg = this.BindingContext as global::Messaging.Shared.Models.Message;
                if ((msg == null) 
                            || (msg.MediaType != global::Messaging.Shared.Models.MediaTypes.Document)) {
                    return;
                }
                Xamarin.Forms.BindableObjectExtensions.SetOnAppTheme(this.imageView, ElvaTo.CustomControls.DrabeLia.EmbeddedSourceProperty, "ElvaTo.Resources.attachment.png", "ElvaTo.Resources.attachment_dark.png");
            }
            catch {
                this.imageView.Clear();
            }
            base.OnBindingContextChanged();
        }
        
    }
}
namespace ElvaTo.Messaging.Views {
    using System;
    
    
    public partial class AudioMessageCell : ElvaTo.Messaging.Views.MessageCellBase {
        
        private global::Messaging.Shared.Models.Message message;
        
        public AudioMessageCell() {
            this.InitializeComponent();
        }
        
        protected override void OnBindingContextChanged() {
            try {
                if (this.message != null) {
                    this.message.IsPlaying.PropertyChanged -= Msg_PropertyChanged;
                    this.message = null;
                }
                this.imageView.Clear();
                this.message = this.BindingContext as global::Messaging.Shared.Models.Message;
                if ((this.message == null) 
                            || (this.message.MediaType != global::Messaging.Shared.Models.MediaTypes.Audio)) {
                    return;
                }
                this.message.IsPlaying.PropertyChanged += Msg_PropertyChanged;
                Xamarin.Forms.BindableObjectExtensions.SetOnAppTheme(this.imageView, ElvaTo.CustomControls.DrabeLia.EmbeddedSourceProperty, this.message.IsPlaying.Value ? "ElvaTo.Resources.audio_pause.png" : "ElvaTo.Resources.audio_play.png", this.message.IsPlaying.Value ? "ElvaTo.Resources.audio_pause_dark.png" : "ElvaTo.Resources.audio_play_dark.png");
            }
            catch {
                if (this.message != null) {
                    this.message.IsPlaying.PropertyChanged -= Msg_PropertyChanged;
                }
                this.imageView.EmbeddedSource = "ElvaTo.Resources.warning.png";
            }
            base.OnBindingContextChanged();
        }
        
        private void Msg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (((this.message != null) 
                        && (e.PropertyName == "Value"))) {
                Xamarin.Forms.BindableObjectExtensions.SetOnAppTheme(this.imageView, ElvaTo.CustomControls.DrabeLia.EmbeddedSourceProperty, this.message.IsPlaying.Value ? "ElvaTo.Resources.audio_pause.png" : "ElvaTo.Resources.audio_play.png", this.message.IsPlaying.Value ? "ElvaTo.Resources.audio_pause_dark.png" : "ElvaTo.Resources.audio_play_dark.png");
            }
        }
        
    }
}
namespace ElvaTo.Messaging.Views {
    using System;
    
    
    public partial class PhotoMessageCell : ElvaTo.Messaging.Views.MessageCellBase {
        
        private global::Messaging.Shared.Models.Message message;
        
        public PhotoMessageCell() {
            this.InitializeComponent();
        }
        
        protected async override void OnBindingContextChanged() {
            try {
                if (this.message != null) {
                    this.message.PropertyChanged -= Msg_PropertyChanged;
                    this.message = null;
                }
                this.imageView.Clear();
                this.message = this.BindingContext as global::Messaging.Shared.Models.Message;
                if ((this.message == null) 
                            || (this.message.MediaType != global::Messaging.Shared.Models.MediaTypes.Photo)) {
                    return;
                }
                ElvaTo.Helpers.AppHexColors.SetOnAppTheme(this.imageView, ElvaTo.CustomControls.DrabeLia.EmbeddedSourceProperty, "ElvaTo.Resources.camera.png", "ElvaTo.Resources.camera_dark.png");
                this.imageView.Aspect = Xamarin.Forms.Aspect.AspectFit;
                if (string.IsNullOrEmpty(this.message.DataFile)) {
                    this.message.PropertyChanged += Msg_PropertyChanged;
                }
                else {
                    Xamarin.Forms.ImageSource img = await  this.LoadDataAsImage(this.message.DataFile);
                    this.imageView.Source = img;
                    this.imageView.Aspect = Xamarin.Forms.Aspect.AspectFit;
                }
            }
            catch {
                if (this.message != null) {
                    this.message.PropertyChanged -= Msg_PropertyChanged;
                }
                this.imageView.EmbeddedSource = "ElvaTo.Resources.warning.png";
                this.imageView.Aspect = Xamarin.Forms.Aspect.AspectFit;
            }
            base.OnBindingContextChanged();
        }
        
        private async void Msg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (((sender is global::Messaging.Shared.Models.Message) 
                        && (e.PropertyName == "DataFile"))) {
                global::Messaging.Shared.Models.Message msg = ((global::Messaging.Shared.Models.Message)(sender));
                this.imageView.Source = await  this.LoadDataAsImage(msg.DataFile);
                this.imageView.Aspect = Xamarin.Forms.Aspect.AspectFit;
            }
        }
        
        private async System.Threading.Tasks.Task<Xamarin.Forms.ImageSource> LoadDataAsImage(string file) {
            if (string.IsNullOrEmpty(file)) {
                return null;
            }
            Net.Shared.Interfaces.IFileService fs = Net.Shared.Kernel.Get<Net.Shared.Interfaces.IFileService>(false);
            if (fs == null) {
                return null;
            }
            await System.Threading.Tasks.Task.Yield();
            return new ElvaTo.Helpers.CustomStreamImageSource() {Key = file, Stream = (System.Threading.CancellationToken token) => System.Threading.Tasks.Task.FromResult(fs.OpenReadFile(file))};
        }
        
    }
}
namespace ElvaTo.Messaging.Views {
    using System;
    using System.Linq;
    
    
    public partial class TextMessageCell : ElvaTo.Messaging.Views.MessageCellBase {
        
        public TextMessageCell() {
            this.InitializeComponent();
        }
        
        protected override void OnBindingContextChanged() {
            this.UpdateFrame();
            this.UpdateButtons();
            base.OnBindingContextChanged();
        }
        
        protected override void ManagerChanged(global::Messaging.Shared.ViewModels.MessagesPageContext o, global::Messaging.Shared.ViewModels.MessagesPageContext n) {
            base.ManagerChanged(o, n);
            if ((o != null)) {
                o.NewMessages -= this.Manager_NewMessages;
            }
            if ((n != null)) {
                n.NewMessages += this.Manager_NewMessages;
            }
            this.UpdateButtons();
        }
        
        private void Manager_NewMessages(object sender, System.Collections.Generic.List<global::Messaging.Shared.Models.Message> e) {
            global::Messaging.Shared.Models.Message msg = this.BindingContext as global::Messaging.Shared.Models.Message;

            if ((msg != null) 
                        && e.Any(x => ((x.ReferenceID == msg.MessageID)))) {
                this.UpdateButtons();
            }
        }
        
        protected override void CellWidthChanged(double value) {
            this.UpdateFrame();
            base.CellWidthChanged(value);
        }
        
        private void UpdateButtons() {
            if ((this.Manager == null)) {
                return;
            }
            global::Messaging.Shared.Models.Message msg = this.BindingContext as global::Messaging.Shared.Models.Message;
            if ((msg == null)) {
                return;
            }
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                try {
                    System.Collections.Generic.List<string> buttons = this.Manager.MessageExtraButtons(msg);
                    this.AutoResponseButtonsPanel.IsVisible = (this.Manager.IsAnswerAllowed(new Guid[] { msg.MessageID }) 
                                && (buttons.Count > 0));
                    this.AutoResponseButtonsPanel.Spacing = (this.AutoResponseButtonsPanel.IsVisible ? 4 : 0);
                    this.AutoResponseButtonsPanel.Children.Clear();
                    foreach (string text in buttons.Take(5)) {
                        Xamarin.Forms.Button button = new Xamarin.Forms.Button() {Command = this.Manager.AutoResponseCommand, CommandParameter = (text, msg.MessageID), Text = text};
                        this.AutoResponseButtonsPanel.Children.Add(button);
                    }
                    if ((buttons.Count > 5)) {
                        Xamarin.Forms.Button button = new Xamarin.Forms.Button() {Text = "..."};
                        button.Clicked += async (object sender, EventArgs e) => {
                            string str = await Net.Shared.Helpers.Messager.ActionSheet(ElvaTo.Resources.AppResources.ButtonSend, ElvaTo.Resources.AppResources.ButtonCancel, null, buttons.ToArray());
                            if ((string.IsNullOrEmpty(str) 
                                        || (str == ElvaTo.Resources.AppResources.ButtonCancel))) {
                                return;
                            }
                            this.Manager?.AutoResponseCommand.Execute((str, msg.MessageID));
                        }
                        ;
                        this.AutoResponseButtonsPanel.Children.Add(button);
                    }
                }
                catch (Exception ex) {
                    Net.Shared.Helpers.Messager.Error(ex.Message);
                }
            });
        }
        
        private void UpdateFrame() {
            try {
                if ((this.frameText != null)) {
                    global::Messaging.Shared.Models.Message msg = this.BindingContext as global::Messaging.Shared.Models.Message;
                    if (((msg != null) 
                                && (!string.IsNullOrEmpty(msg.Text) 
                                && ((this.labelText.FontSize * msg.Text.Length) 
                                > (this.CellWidth - 100))))) {
                        this.frameText.SetBinding(Xamarin.Forms.VisualElement.WidthRequestProperty, new Xamarin.Forms.Binding("CellWidth", source: this));
                        return;
                    }
                }
                this.frameText?.ClearValue(Xamarin.Forms.VisualElement.WidthRequestProperty);
            }
            catch {
                this.frameText?.ClearValue(Xamarin.Forms.VisualElement.WidthRequestProperty);
            }
        }
        
    }
}
