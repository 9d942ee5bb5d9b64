/*
 * Shows a bound ButtonComponent as one of three buttons from the XAML: text only, image only, or
 * image and text together. InitComponentAsync sets one background colour on all three buttons,
 * then picks one from which of the component's Image and Text strings are blank. For the mixed
 * button it splits layoutGrid into two rows or two columns according to Position, with the image
 * in the auto-sized one. The image loads only after the visible button is chosen.
 */
using ElvaTo.Helpers;
using ElvaTo.Messaging.Views.UI.Components.Models;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonComponentView : ComponentViewBase
    {
        /// <summary>
        /// Null whenever the binding context is not a ButtonComponent.
        /// </summary>
        protected ButtonComponent Context => this.BindingContext as ButtonComponent;

        public ButtonComponentView()
        {
            this.InitializeComponent();
        }

        protected override async Task InitComponentAsync()
        {
            // All three buttons get the same colour, so whichever one stays visible matches; with
            // no Color set the theme colour is used.
            this.imageButton.BackgroundColor = this.mixedButton.BackgroundColor = this.textButton.BackgroundColor =
                Xamarin.Forms.Color.FromHex(this.Context?.Color ?? AppHexColors.Theme30);

            //text only
            if (string.IsNullOrWhiteSpace(this.Context.Image))
            {
                // A blank Image wins before Text is checked, so a component with both Image and
                // Text blank still shows the text button.
                this.imageButton.IsVisible = false;
                this.textButton.IsVisible = true;
                this.mixedButton.IsVisible = false;
                return;
            }

            //image only
            if (string.IsNullOrWhiteSpace(this.Context.Text))
            {
                this.imageButton.IsVisible = true;
                this.textButton.IsVisible = false;
                this.mixedButton.IsVisible = false;

                await this.Context.LoadImage(this.imageView, this.Context.Image);
                return;
            }

            // Reached only when both Image and Text are non-blank.
            this.imageButton.IsVisible = false;
            this.textButton.IsVisible = false;
            this.mixedButton.IsVisible = true;

            //else mixed
            switch (this.Context.Position)
            {
                // The new definition without a size takes the default star size, so the text gets
                // the space the auto-sized image leaves.
                case ImagePosition.Left:
                    this.layoutGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition() { Width = GridLength.Auto });
                    this.layoutGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition());

                    Xamarin.Forms.Grid.SetColumn(this.imageView2, 0);
                    Xamarin.Forms.Grid.SetColumn(this.textView, 1);

                    this.textView.HorizontalOptions = Xamarin.Forms.LayoutOptions.Start;
                    break;
                case ImagePosition.Top:
                    this.layoutGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition() { Height = GridLength.Auto });
                    this.layoutGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition());

                    Xamarin.Forms.Grid.SetRow(this.imageView2, 0);
                    Xamarin.Forms.Grid.SetRow(this.textView, 1);

                    this.textView.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
                    break;
                case ImagePosition.Right:
                    this.layoutGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition());
                    this.layoutGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition() { Width = GridLength.Auto });

                    Xamarin.Forms.Grid.SetColumn(this.textView,0);
                    Xamarin.Forms.Grid.SetColumn(this.imageView2, 1);

                    break;
                case ImagePosition.Bottom:
                    this.layoutGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition());
                    this.layoutGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition() { Height = GridLength.Auto });

                    Xamarin.Forms.Grid.SetRow(this.textView, 0);
                    Xamarin.Forms.Grid.SetRow(this.imageView2, 1);

                    this.textView.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
                    break;
            }

            // Any other Position value adds no definitions, but the image is still loaded into
            // imageView2.
            await this.Context.LoadImage(this.imageView2,this.Context.Image);
        }
    }
}
