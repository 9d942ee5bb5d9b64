/*
 * Fills the action row with one compact image-and-text button per source item, then sets the row's
 * spacing and image size and loads its image. Everything reads the bound ActionRowComponent, so
 * the binding context must be set before initialisation runs.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.Messaging.Views.UI.Components.Models;


namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ActionRowComponentView : ComponentViewBase
    {
		/// <summary>
		/// Null when BindingContext is not an ActionRowComponent, and InitComponentAsync uses it
		/// without a null check.
		/// </summary>
		protected ActionRowComponent Context { get { return BindingContext as ActionRowComponent; } }

        #region Constructors

        public ActionRowComponentView()
		{
			InitializeComponent();
            
		}

        #endregion

        #region Methods

        protected override async Task InitComponentAsync()
	    {
            foreach (var t in Context.Source.Items)
            {
                var view = new CompactTextImageView
                {
                    BindingContext = t,
                    HeightRequest = 36,
                    Position = ImagePosition.Left
                };
                // Items with blank or whitespace text become 36 by 36 square icon buttons.
                if (string.IsNullOrWhiteSpace(t.Text))
                    view.WidthRequest = 36;
                view.SetTintEffect(true);
                buttonsStack.Children.Add(view);
            }
            // Set properties, eg: layout & other visual settings
            layoutGrid.ColumnSpacing = string.IsNullOrEmpty(Context.Image) ? 0 : 20;
            // Only ImageAspect.Fill maps to AspectFill; every other value falls back to AspectFit.
            imageView.Aspect = Context.Aspect == ImageAspect.Fill ? Aspect.AspectFill : Aspect.AspectFit;
            
            // Phones get a 64-unit square image, every other idiom 92.
            imageView.WidthRequest = Device.Idiom == TargetIdiom.Phone ? 64 : 92;
            imageView.HeightRequest = Device.Idiom == TargetIdiom.Phone ? 64 : 92;

            // Awaited last, so initialisation completes only after the image load finishes.
            await Context.LoadImage(imageView, Context.Image);
        }

        #endregion
    }
}
