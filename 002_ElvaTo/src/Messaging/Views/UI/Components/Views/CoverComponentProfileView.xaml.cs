/*
 * Sizes and fills a profile cover view from its bound cover component: the header height follows
 * the component size and device idiom, then the header gets an image or colour and the inner image
 * loads with a mapped aspect.
 */
using ElvaTo.Messaging.Views.UI.Components.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoverComponentProfileView : ComponentViewBase
    {

        protected Models.CoverComponent Context
        {
            // The as cast yields null when the binding context is not a cover component.
            get { return BindingContext as Models.CoverComponent; }
        }

        public CoverComponentProfileView()
        {
            InitializeComponent();
        }

        protected override async Task InitComponentAsync()
        {
            
            // Example: compact gives 96 on a phone and 128 elsewhere; other sizes give 128 and
            // 192.
            if (Context.Size== ComponentSizes.Compact)
            {
                headerImageView.HeightRequest = Device.Idiom == TargetIdiom.Phone ? 96 : 128;
            }
            else
            {
                headerImageView.HeightRequest = Device.Idiom == TargetIdiom.Phone ? 128 : 192;

            }


            await Context.LoadImageOrColor(headerImageView, Context.HeaderImage, Context.HeaderColor, 1024, 1024);

            if (Context == null)
                return;


            // Fill maps to AspectFill; every other aspect value maps to AspectFit.
            imageView.Aspect = Context.Aspect == ImageAspect.Fill ? Aspect.AspectFill : Aspect.AspectFit;
            // Requested at 256 by 256, smaller than the header's 1024 by 1024.
            await Context.LoadImage(imageView, Context.Image,256,256);




        }
    }
}
