/*
 * Cover view that sizes the header by component size and idiom, fills it with an image or colour,
 * and then loads a main image whose aspect follows the component's setting.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Messaging.Views.UI.Components.Models;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoverComponentView : ComponentViewBase
    {
        protected new CoverComponent Context => BindingContext as CoverComponent;

     
        public CoverComponentView()
        {
            InitializeComponent();
        }

        protected override async Task InitComponentAsync()
        {
            // Header image
            if (Context.Size == ComponentSizes.Compact)
            {
                // Compact heights are 96 on phones and 128 elsewhere; the normal size below uses
                // 128 and 192.
                headerImageView.HeightRequest = Device.Idiom == TargetIdiom.Phone ? 96 : 128;
            }
            else
            {
                headerImageView.HeightRequest = Device.Idiom == TargetIdiom.Phone ? 128 : 192;
            }
            // The header falls back to HeaderColor through LoadImageOrColor, with the image
            // bounded to 1024 by 1024.
            await Context.LoadImageOrColor(headerImageView, Context.HeaderImage, Context.HeaderColor, 1024, 1024);
            if (Context == null)
                return; // Context could be null at this point since taking a while to load image...

            // Main image
            imageView.Aspect = Context.Aspect == ImageAspect.Fill ? Aspect.AspectFill : Aspect.AspectFit;
            // The main image is bounded to 256 by 256.
            await Context.LoadImage(imageView, Context.Image, 256, 256);
        }
    }
}
