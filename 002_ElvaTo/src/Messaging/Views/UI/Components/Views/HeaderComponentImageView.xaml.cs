/*
 * Sizes and loads a header's image from the bound HeaderComponent: the gap, aspect and a square
 * size are set first, then the image loads asynchronously.
 */
using System.Threading.Tasks;
using ElvaTo.Messaging.Views.UI.Components.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderComponentImageView : ComponentViewBase
    {
        public HeaderComponentImageView() => InitializeComponent();

        /// <summary>
        /// Null unless BindingContext is a HeaderComponent, which InitComponentAsync requires.
        /// </summary>
        protected HeaderComponent Context => BindingContext as HeaderComponent;

        protected override async Task InitComponentAsync()
        {
            // Without an image, the column gap collapses to 0 so no empty gutter shows.
            layoutGrid.ColumnSpacing = string.IsNullOrEmpty(Context.Image) ? 0 : 20;
            imageView.Aspect = Context.Aspect == ImageAspect.Fill ? Aspect.AspectFill : Aspect.AspectFit;
            // Compact gives a 172 square; any other size gives 256.
            if (Context.Size == ComponentSizes.Compact)
            {
                imageView.WidthRequest = 172.0;
                imageView.HeightRequest = 172.0;
            }
            else
            {
                imageView.WidthRequest = 256.0;
                imageView.HeightRequest = 256.0;
            }
            await Context.LoadImage(imageView, Context.Image, 512, 512);
        }
    }
}
