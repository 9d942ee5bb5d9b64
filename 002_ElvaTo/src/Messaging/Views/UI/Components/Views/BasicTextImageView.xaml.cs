/*
 * Shows a bound TextImage as one of three buttons: text only, image only, or text with image,
 * chosen by which of the context's Image and Text strings are blank. The Position setter rebuilds
 * the rows or columns of the inner layout grid so the mixed button's image sits beside, above or
 * below its text. The size and corner properties pass their values on to the image views and
 * buttons declared in XAML. When the binding context changes, colors and visibility are reset and
 * the matching image is loaded; ActionClickCommand runs Send, which passes the context's Value up
 * to its grandparent.
 */
using FFImageLoading.Forms;
using Net.Shared.Helpers;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Effects;
using ElvaTo.Helpers;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.Messaging.Views.UI.Components.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicTextImageView : Grid
    {
        /// <summary>
        /// Starts as Top, but the grid rows exist only once the setter has run, which the
        /// constructor does explicitly.
        /// </summary>
        private ImagePosition position = ImagePosition.Top;
        public TextImage Context => BindingContext as TextImage;

        public Command ActionClickCommand { get; private set; }
        /// <summary>
        /// Each set clears every row and column definition and rebuilds them. For Right, the grid
        /// gets a star column and then an auto column, with the text in column 0, the image in
        /// column 1 and both in row 0. A value outside the four cases leaves the grid with no
        /// definitions.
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
                        layoutGrid.ColumnDefinitions.Add(new ColumnDefinition
                        { Width = GridLength.Auto });
                        layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());

                        Grid.SetColumn(imageView2, 0);
                        Grid.SetColumn(textView, 1);
                        Grid.SetRow(imageView2, 0);
                        Grid.SetRow(textView, 0);
                        // Column indices are set here but never reset. A view that moves
                        // from Left to Top keeps column 0 or 1, and with no column definitions
                        // that index falls back to a single column.
                        textView.HorizontalOptions = LayoutOptions.Start;
                        break;
                    case ImagePosition.Top:

                        layoutGrid.RowDefinitions.Add(new RowDefinition
                        { Height = GridLength.Auto });
                        layoutGrid.RowDefinitions.Add(new RowDefinition());

                        Grid.SetRow(imageView2, 0);
                        Grid.SetRow(textView, 1);
                        textView.HorizontalTextAlignment = TextAlignment.Center;
                        break;
                    case ImagePosition.Right:
                        layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        layoutGrid.ColumnDefinitions.Add(new ColumnDefinition
                        { Width = GridLength.Auto });

                        Grid.SetColumn(textView, 0);
                        Grid.SetColumn(imageView2, 1);
                        Grid.SetRow(imageView2, 0);
                        Grid.SetRow(textView, 0);
                        break;
                    case ImagePosition.Bottom:
                        layoutGrid.RowDefinitions.Add(new RowDefinition());
                        layoutGrid.RowDefinitions.Add(new RowDefinition
                        { Height = GridLength.Auto });

                        Grid.SetRow(textView, 0);
                        Grid.SetRow(imageView2, 1);
                        textView.HorizontalTextAlignment = TextAlignment.Center;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The getter reads only imageView2 while the setter writes both image views, so the two
        /// match only when sized through this property.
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
        /// Read back from mixedButton alone, though both buttons are written.
        /// </summary>
        public float CornerRadius
        {
            get => mixedButton.CornerRadius;

            set
            {
                imageButton.CornerRadius = value;
                mixedButton.CornerRadius = value;
            }
        }
        /// <summary>
        /// Guards Send against a tap that arrives while a send is in progress; it is restored in
        /// the finally block.
        /// </summary>
        bool _canTap = true;

        public BasicTextImageView()
        {
            ActionClickCommand = new Command(Send);

            InitializeComponent();

            // Assigned after InitializeComponent because the setter uses layoutGrid, imageView2
            // and textView, which the generated XAML code creates.
            Position = ImagePosition.Top;
        }

        /// <summary>
        /// Removes every effect from both image views, then with the default true adds a White10
        /// tint to each; false leaves both with no effects.
        /// </summary>
        public void SetTintEffect(bool value = true)
        {
            imageView.Effects.Clear();
            imageView2.Effects.Clear();
            if (value)
            {
                imageView.Effects.Add(new TintImageEffect(AppHexColors.White10));
                imageView2.Effects.Add(new TintImageEffect(AppHexColors.White10));
            }
        }

        /// <summary>
        /// Runs as async void; colors and visibility are already set when an image load yields, so
        /// the chosen button is in place before its image arrives.
        /// </summary>
        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Read before the null check; with a null context it is null and goes unused.
            var parent = Context?.Parent?.Parent as ButtonBlockComponent;
            // Both image views are cleared before the null check, so a context that becomes null
            // still drops the previous image.
            imageView.Clear();
            imageView2.Clear();

            if (Context == null)
                return;

            // All three buttons share one background; Theme30 is used when the context has no
            // Color.
            textButton.BackgroundColor =
                mixedButton.BackgroundColor =
                imageButton.BackgroundColor =
                    Color.FromHex(Context?.Color ?? AppHexColors.Theme30);

            // Image decides first: a blank Image gives the text button even if Text is also blank,
            // an Image without Text gives the image button loaded at 512 by 512, and both give the
            // mixed button at 256 by 256.
            if (string.IsNullOrWhiteSpace(Context.Image))
            {
                imageButton.IsVisible = false;
                textButton.IsVisible = true;
                mixedButton.IsVisible = false;
            }
            else if (string.IsNullOrWhiteSpace(Context.Text))
            {
                // Only inside a horizontal stack does the image-only button get a fixed width of
                // 128.
                if (parent != null && parent.Layout == ItemsLayouts.HorizontalStack)
                {
                    WidthRequest = 128;
                }

                imageButton.IsVisible = true;
                textButton.IsVisible = false;
                mixedButton.IsVisible = false;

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

        private void Send()
        {
            // A tap that arrives while _canTap is false is dropped.
            if (!_canTap)
                return;

            try
            {
                _canTap = false;
                // Nothing is sent when the context or either parent is null.
                Context?.Parent?.Parent?.SendMessage(Context.Value);
            }
            catch (Exception e)
            {
                // Failures are reported through Messager.Error instead of reaching the command's
                // caller.
                Messager.Error(e);
            }
            finally
            {
                _canTap = true;
            }
        }
    }
}
