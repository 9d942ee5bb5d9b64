/*
 * Shows a themed video placeholder in a message cell: each time the bound item changes, the old
 * image is cleared, and a light or dark embedded image is set only for video messages.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo;
using ElvaTo.CustomControls;
using Messaging.Shared.Models;

namespace ElvaTo.Messaging.Views
{
	public partial class VideoMessageCell : MessageCellBase
	{
		public VideoMessageCell()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
            try
            {
                imageView.Clear(); // get rid of image while we load the next

                if (!(this.BindingContext is Message message) || message.MediaType != MediaTypes.Video)
                    return;

                // The first resource is used under the light theme, the second under dark.
                imageView.SetOnAppTheme(DrabeLia.EmbeddedSourceProperty, "ElvaTo.Resources.video.png", "ElvaTo.Resources.video_dark.png");
            }
            catch
            {
                // A failure while setting the image leaves the cell blank.
                imageView.Clear();
            }

            base.OnBindingContextChanged();
		}
	}
}
