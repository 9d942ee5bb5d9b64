/*
 * Shows a bound TextImage as one of three buttons (text only, image only, or text with image)
 * inside a Xamarin.Forms Grid. When the binding context changes, it picks the button from which of
 * Image and Text are blank, sets all three buttons to one color, and loads the image at a size
 * that suits the chosen button. Position rearranges image and text inside layoutGrid. A tap runs
 * Send, which passes the context's Value to the SendMessage of the context's grandparent.
 */
using System;
using Net.Shared.Helpers;
using ElvaTo.Messaging.Views.UI.Components.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompactTextImageView : Grid
    {
        public CompactTextImageView()
        {
            ActionClickCommand = new Command(Send);
            InitializeComponent();
        }


        /// <summary>
        /// Null whenever the binding context is not a TextImage; OnBindingContextChanged and Send
        /// then show or send nothing.
        /// </summary>
        public DataSources.TextImage Context
        {
            get => BindingContext as DataSources.TextImage;
        }

        public Command ActionClickCommand { get; }


        /// <summary>
        /// Each set rebuilds layoutGrid from scratch: the image gets an Auto track sized to its
        /// content and the text gets the remaining star track. Left and Right add only columns and
        /// Top and Bottom only rows, so the other axis is left with no definitions.
        /// </summary>
        public ImagePosition Position
        {
            get => position;
            set
            {
                position = value;

                layoutGrid.ColumnDefinitions.Clear();
                layoutGrid.RowDefinitions.Clear();

                switch (Position)
                {
                    case ImagePosition.Left:
                        layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());

                        SetColumn(imageView2, 0);
                        SetColumn(textView, 1);

                        textView.HorizontalOptions = LayoutOptions.Start;
                        break;

                    case ImagePosition.Top:

                        layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        layoutGrid.RowDefinitions.Add(new RowDefinition());

                        SetRow(imageView2, 0);
                        SetRow(textView, 1);

                        textView.HorizontalTextAlignment = TextAlignment.Center;
                        break;

                    case ImagePosition.Right:
                        layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                        SetColumn(textView, 0);
                        SetColumn(imageView2, 1);

                        break;

                    case ImagePosition.Bottom:
                        layoutGrid.RowDefinitions.Add(new RowDefinition());
                        layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        SetRow(textView, 0);
                        SetRow(imageView2, 1);

                        textView.HorizontalTextAlignment = TextAlignment.Center;
                        break;
                }
            }
        }

        /// <summary>
        /// The getter reads imageView2 only, while the setter sizes both image views so the
        /// image-only and mixed buttons stay the same size.
        /// </summary>
        public double ImageWidth
        {
            get => imageView2.WidthRequest;
            set
            {
                imageView.WidthRequest = value;
                imageView2.WidthRequest = value;
            }
        }

        public double ImageHeight
        {
            get => imageView2.HeightRequest;
            set
            {
                imageView.HeightRequest = value;
                imageView2.HeightRequest = value;
            }
        }

        /// <summary>
        /// Applied to all three buttons so switching between them keeps the same shape; the getter
        /// reads textButton.
        /// </summary>
        public int CornerRadius
        {
            get => textButton.CornerRadius;
            set
            {
                textButton.CornerRadius = value;
                imageButton.CornerRadius = value;
                mixedButton.CornerRadius = value;
            }
        }

        /// <summary>
        /// Assigning the field directly does not run the Position setter, so layoutGrid keeps its
        /// XAML layout until Position is set.
        /// </summary>
        ImagePosition position = ImagePosition.Top;

        /// <summary>
        /// Set while Send is running so a tap that arrives during SendMessage is ignored.
        /// </summary>
        bool _canTap = true;

        public void SetTintEffect(bool value = true)
        {
            // Clearing first keeps repeated calls from stacking tint effects; passing false only
            // removes the tint.
            imageView2.Effects.Clear();

            if (value)
            {
                imageView2.Effects.Add(new CustomControls.Effects.TintImageEffect(ElvaTo.Helpers.AppHexColors.White10));
            }
        }


        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Looked up before the null check; it is used only to fix the width of an image-only
            // button in a horizontal stack.
            var buttonBlock = Context?.Parent?.Parent as ButtonBlockComponent;

            // Cleared before the null check so a reused view never keeps the previous item's
            // picture, even when the new context is null.
            imageView.Clear();
            imageView2.Clear();

            if (Context is null)
            {
                return;
            }

            // With Context.Color null, all three buttons fall back to the Theme30 color.
            textButton.BackgroundColor = mixedButton.BackgroundColor = imageButton.BackgroundColor = Color.FromHex(Context?.Color ?? ElvaTo.Helpers.AppHexColors.Theme30);

            // Blank Image means text only, an Image with blank Text means image only, and both set
            // means the mixed button.
            if (string.IsNullOrWhiteSpace(Context.Image))
            {
                imageButton.IsVisible = false;
                textButton.IsVisible = true;
                mixedButton.IsVisible = false;
            }
            else if (string.IsNullOrWhiteSpace(Context.Text))
            {

                if (buttonBlock != null && buttonBlock.Layout == ItemsLayouts.HorizontalStack)
                {
                    WidthRequest = 128;
                }

                imageButton.IsVisible = true;
                textButton.IsVisible = false;
                mixedButton.IsVisible = false;

                // The image-only button loads at 512×512, while the mixed button, where the image
                // shares space with text, loads at 256×256.
                await Context.LoadImage(imageView, 512, 512);
            }
            else
            {
                imageButton.IsVisible = false;
                textButton.IsVisible = false;
                mixedButton.IsVisible = true;

                await Context.LoadImage(imageView2, 256, 256);
            }
        }

        void Send()
        {
            if (!_canTap)
            {
                return;
            }

            try
            {
                _canTap = false;
                // If Context is null, the null-conditional chain skips the whole call, so
                // Context.Value is never read.
                Context?.Parent?.Parent?.SendMessage(Context.Value);
            }
            catch (Exception ex)
            {
                // Failures from SendMessage are reported through Messager instead of escaping the
                // command, and the finally block re-enables tapping either way.
                Messager.Error(ex);
            }
            finally
            {
                _canTap = true;
            }
        }
    }
}
