/*
 * Lays out a header view's image from its bound HeaderComponent model during component
 * initialization, picking column spacing, aspect and size before loading the image.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo.Messaging.Views.UI.Components.Models;

namespace ElvaTo.Messaging.Views.UI.Components.Views {
	
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class HeaderComponentSimpleView : ComponentViewBase {

		/// <summary>
		/// Null when BindingContext is not a HeaderComponent, so the binding must be set before
		/// InitComponentAsync runs.
		/// </summary>
		protected Models.HeaderComponent Context => BindingContext as ElvaTo.Messaging.Views.UI.Components.Models.HeaderComponent;

		public HeaderComponentSimpleView () {
			InitializeComponent ();
		}

		protected override async Task InitComponentAsync () {
			// Without an image, zero spacing leaves no gap beside the image column.
			layoutGrid.ColumnSpacing = string.IsNullOrEmpty (Context.Image) ? 0 : 20;

			imageView.Aspect = Context.Aspect == ImageAspect.Fill ? Aspect.AspectFill : Aspect.AspectFit;			
			// Compact gives 32 on phones and 48 elsewhere; every other size gives 64 or 92.
			if (Context.Size == ComponentSizes.Compact) {
				imageView.WidthRequest = Device.Idiom == TargetIdiom.Phone ? 32 : 48;
				imageView.HeightRequest = Device.Idiom == TargetIdiom.Phone ? 32 : 48;
			} else {
				imageView.WidthRequest = Device.Idiom == TargetIdiom.Phone ? 64 : 92;
				imageView.HeightRequest = Device.Idiom == TargetIdiom.Phone ? 64 : 92;
			}
			await Context.LoadImage (imageView, Context.Image, 256, 256);
		}

	}

}
