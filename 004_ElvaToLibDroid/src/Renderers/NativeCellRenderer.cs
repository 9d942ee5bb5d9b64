/*
 * Fills a reusable Android row view for a NativeCell with its text, detail text and an
 * asynchronously loaded, tinted image. The view's Tag remembers which image name the row holds. A
 * recycled row that already holds the wanted image is returned at once; otherwise the old bitmap
 * is released and the new one is applied only if the row still wants it when loading finishes.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ElvaTo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ViewCellRenderer = Xamarin.Forms.Platform.Android.ViewCellRenderer;
namespace ElvaTo.Lib.Droid.Renderers {
	public class NativeCellRenderer : ViewCellRenderer {
		protected override Android.Views.View GetCellCore(
			Xamarin.Forms.Cell item,
			Android.Views.View convertView,
			Android.Views.ViewGroup parent,
			Android.Content.Context context) {
			var nativeCell = (CustomControls.Cells.NativeCell)item;
			// A recycled convertView is reused as is; inflating requires the context to be an
			// Activity because of the cast.
			var cellCore = convertView ?? ((Activity)context).LayoutInflater.Inflate(Resource.Layout.nativecell, null);
			if (nativeCell != null) {
				var textView = cellCore.FindViewById<TextView>(Resource.Id.TextView);
				textView.Text = nativeCell.Text;
				var detailView = cellCore.FindViewById<TextView>(Resource.Id.DetailView);
				detailView.Text = nativeCell.Detail;
				detailView.SetTextColor(Color.FromHex(AppHexColors.Shadow03).ToAndroid());

				// When a recycled row already holds this image name, only the texts are refreshed
				// and the current bitmap is kept.
				if (cellCore.Tag != null && string.Equals(cellCore.Tag.ToString(), nativeCell.Image)) {
					return cellCore;
				}

				cellCore.Tag = nativeCell.Image;
			}

			var img = cellCore.FindViewById<ImageView>(Resource.Id.ImageView);
			if (img.Drawable != null) {
				// The previous bitmap is disposed and cleared before the new load starts, so a
				// recycled row never shows the image of the cell it showed before.
				using (var oldDrawable = img.Drawable as BitmapDrawable) {
					if (oldDrawable != null && oldDrawable.Bitmap != null) {
						oldDrawable.Bitmap.Dispose();
					}
				}

				img.SetImageBitmap(null);
			}

			if (nativeCell != null && !string.IsNullOrWhiteSpace(nativeCell.Image)) {
				var requestedImage = nativeCell.Image;
				ResourceManager.GetBitmapAsync(context.Resources, requestedImage)
					.ContinueWith(t => {
						// The row may have been recycled while loading: if it was asked for a.png,
						// then reused for b.png, its Tag reads b.png and the a.png result is
						// dropped.
						if (t.Result != null && cellCore.Tag != null && string.Equals(cellCore.Tag.ToString(), requestedImage)) {
							img.SetImageBitmap(t.Result);
							img.SetColorFilter(Color.FromHex(AppHexColors.Black01).ToAndroid());
						}
					}, TaskScheduler.FromCurrentSynchronizationContext());
			}

			return cellCore;
		}
	}
}
