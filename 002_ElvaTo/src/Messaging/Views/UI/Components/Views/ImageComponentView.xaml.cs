/*
 * Sizes and fills an image view from the component's aspect and size settings, then awaits the
 * component's image load into that view.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo.Messaging.Views.UI.Components.Models;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageComponentView : ComponentViewBase
    {
        /// <summary>
        /// Evaluates to null when fbn is not an ImageComponent; InitComponentAsync reads it without
        /// checking.
        /// </summary>
        protected ImageComponent Context { get { return fbn as ImageComponent; } }

        public ImageComponentView()
        {
            InitializeComponent();
        }

        protected override async Task InitComponentAsync()
        {
            // Only Fill maps to AspectFill; every other aspect value shows as AspectFit.
            imageView.Aspect = Context.Aspect == ImageAspect.Fill ? Aspect.AspectFill : Aspect.AspectFit;

            // Compact gives a 172 square, and any other size gives 256.
            if (Context.Size == ComponentSizes.Compact)
            {
                imageView.WidthRequest = 172;
                imageView.HeightRequest = 172;
            }
            else
            {
                imageView.WidthRequest = 256;
                imageView.HeightRequest = 256;
            }

            // The 1024 by 1024 arguments stay the same whatever size was requested above.
            await Context.LoadImage(imageView, Context.Image, 1024, 1024);
        }
    }
}
