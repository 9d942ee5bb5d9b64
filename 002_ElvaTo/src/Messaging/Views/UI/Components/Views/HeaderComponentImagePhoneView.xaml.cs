/*
 * Shows a header component's image in the phone layout by reading the bound component's aspect and
 * size settings, sizing the image view, then letting the component load its image into it.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo.Messaging.Views.UI.Components.Models;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderComponentImagePhoneView : ComponentViewBase
    {
        /// <summary>
        /// Null when the binding context is not a HeaderComponent, and InitComponentAsync uses it
        /// without a check.
        /// </summary>
        protected HeaderComponent Context { get { return this.BindingContext as HeaderComponent; } }

        public HeaderComponentImagePhoneView()
        {
            InitializeComponent();
        }

        protected async override Task InitComponentAsync()
        {
            // Only Fill becomes AspectFill; any other aspect falls back to AspectFit.
            this.imageView.Aspect = Context.Aspect == ImageAspect.Fill ? Aspect.AspectFill : Aspect.AspectFit;

            // Compact gets 172, every other size gets 256.
            if (Context.Size == ComponentSizes.Compact)
            {
                this.imageView.HeightRequest = 172;
            }
            else
            {
                this.imageView.HeightRequest = 256;
            }

            await Context.LoadImage(this.imageView, Context.Image);
        }

    }
}
