/*
 * Displays a ListItem as a tile with title, value and subtitle labels and an image, and forwards
 * taps as messages. Each label is shown only when its text is non-empty. The value and subtitle
 * are centred when there is no title. The image is loaded from the item. The tile subscribes to
 * the bound item's property changes to keep this current, and unsubscribes from the previous item
 * when the binding context changes. Both the tap handler and the command go through Send, which
 * passes a string to the item's grandparent and reports errors through Messager.
 */
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.ComponentModel;
using Net.Shared.Helpers;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicTileView : Frame
    {
        /// <summary>
        /// A string parameter is sent as is; any other parameter, null included, falls back to the
        /// bound item's Key.
        /// </summary>
        public Command ActionClickCommand { get; private set; }

        /// <summary>
        /// Blocks re-entry into Send while a message is being sent; finally resets it so a throwing
        /// send doesn't disable later taps.
        /// </summary>
        private bool _canTap = true;

        public ListItem Context { get; set; }

        public double ImageHeight
        {
            get
            {
                return this.imageView.HeightRequest;
            }
            set
            {
                imageView.HeightRequest = value;
            }
        }

        public BasicTileView()
        {
            this.ActionClickCommand = new Command(x =>
            {
                var arg = x as string;

                if(!(x is string))
                    arg = this.Context?.Key;

                this.Send(arg);
            });

            this.InitializeComponent();
	    }

        protected async override void OnBindingContextChanged()
        {
            // Detaches from the old item first, so this tile stops reacting to an item it no
            // longer shows.
            if (this.Context != null)
                this.Context.PropertyChanged -= Context_PropertyChanged;

            this.Context = this.BindingContext as ListItem;

            base.OnBindingContextChanged();

            if (this.Context != null)
            {
                this.Context.PropertyChanged += Context_PropertyChanged;

                this.titleLabel.IsVisible = !string.IsNullOrEmpty(this.Context.Title);
                this.valueLabel.IsVisible = !string.IsNullOrEmpty(this.Context.Value);
                this.subtitleLabel.IsVisible = !string.IsNullOrEmpty(this.Context.Subtitle);
                this.valueLabel.HorizontalTextAlignment = string.IsNullOrEmpty(this.Context.Title) ? TextAlignment.Center : TextAlignment.Start;
                this.subtitleLabel.HorizontalTextAlignment = this.valueLabel.HorizontalTextAlignment;

                await this.Context.LoadImage(this.imageView);
            }
        }

        private async void Context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Either property changing reloads the image through the same call used at
                // binding.
                case nameof(this.Context.Image):
                case nameof(this.Context.Color):
                    await this.Context.LoadImage(this.imageView);
                    break;

                case nameof(this.Context.Title):
                    this.titleLabel.IsVisible = !string.IsNullOrEmpty(this.Context.Title);
                    // Mirrors the binding rule: an empty or null Title centres the value, and the
                    // subtitle copies that alignment.
                    this.valueLabel.HorizontalTextAlignment = string.IsNullOrEmpty(this.Context.Title) ? TextAlignment.Center : TextAlignment.Start;
                    this.subtitleLabel.HorizontalTextAlignment = this.valueLabel.HorizontalTextAlignment;

                    break;

                case nameof(this.Context.Value):
                    this.valueLabel.IsVisible = !string.IsNullOrEmpty(this.Context.Value);

                    break;

                case nameof(this.Context.Subtitle):
                    this.subtitleLabel.IsVisible = !string.IsNullOrEmpty(this.Context.Subtitle);

                    break;
            }
        }

        private void Cell_Clicked(object sender, EventArgs e)
        {
            this.Send(this.Context?.Key);
        }

        private void Send(string value)
        {
            if (!this._canTap)
                return;

            try
            {
                this._canTap = false;

                // If Context, its Parent or that Parent's Parent is null, nothing is sent and no
                // error is raised.
                this.Context?.Parent?.Parent?.SendMessage(value);
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
            finally
            {
                this._canTap = true;
            }
        }
    }
}
