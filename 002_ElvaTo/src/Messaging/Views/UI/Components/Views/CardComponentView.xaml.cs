/*
 * Card view that reads its CardComponent from BindingContext and, in its async init override,
 * hides one pair of controls by component size, then loads the header image (bounded to 1024 by
 * 1024) and the main image, one after the other.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Messaging.Views.UI.Components.Models;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardComponentView : ComponentViewBase
    {
        /// <summary>
        /// The as-cast yields null when BindingContext is not a CardComponent, and new hides the
        /// base Context with this typed one.
        /// </summary>
        protected new CardComponent Context => BindingContext as CardComponent;

     
        public CardComponentView()
        {
            InitializeComponent();
        }

        protected override async Task InitComponentAsync()
        {
            // Size specific layout
            if (Context.Size == ComponentSizes.Compact)
                compactStackView.IsVisible = normalStackView.IsVisible = false;
            else
                spacerView.IsVisible = actionStackView.IsVisible = false;

            // Images
            await Context.LoadImage(headerImageView, Context.HeaderImage, 1024, 1024);
            // No size bounds are passed here, unlike the header image.
            await Context.LoadImage(imageView, Context.Image);
        }
    }
}
