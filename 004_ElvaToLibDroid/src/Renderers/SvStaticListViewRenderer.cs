/*
 * Renders SvStaticListView and marks the native list as not being a scroll container when the
 * element's IsScrollable is false.
 */
using Android.Content;
using ElvaTo.CustomControls;
using Xamarin.Forms.Platform.Android;
namespace ElvaTo.Lib.Droid.Renderers {
	public class SvStaticListViewRenderer : ListViewRenderer {
		public SvStaticListViewRenderer(Context context) : base(context) {
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e) {
			base.OnElementChanged(e);

			if (Control != null && e.NewElement != null) {
				var svListView = e.NewElement as SvStaticListView;
				// Scrollable lists keep the default setting; only IsScrollable false changes it.
				if (!svListView.IsScrollable) {
					this.SetScrollContainer(false);
				}
			}
		}
	}
}
