/*
 * Draws a ThemedIcon as an Android ImageView whose drawable is tinted with the element's
 * Foreground color. The drawable, its mutated copy and the color filter are rebuilt whenever
 * Source or Foreground changes, and the previous ones are disposed first. A missing control, an
 * empty source or a drawable that cannot be loaded leaves the view empty. Disposal releases all
 * three objects once.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.CustomControls;
using Xamarin.Forms.Platform.Android;
namespace ElvaTo.Lib.Droid.Renderers {
	public class ThemedIconRenderer : ViewRenderer<ThemedIcon, ImageView> {
		#region Construction

		public ThemedIconRenderer(Context context) : base(context) {
			AutoPackage = false;
		}

		#endregion

		#region Disposal

		bool _isDisposed;

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if (disposing) {
				// The flag makes repeated Dispose calls release the drawables only once and stops
				// later updates.
				if (this._isDisposed) return;
				this._isDisposed = true;
				this.drawable?.Dispose();
				this.drawable = null;
				this.mutateable?.Dispose();
				this.mutateable = null;
				this.filter?.Dispose();
				this.filter = null;
			}
		}

		#endregion

		#region Drawable Management

		LightingColorFilter filter;
		Drawable drawable;
		Drawable mutateable;

		/// <summary>
		/// Called to update render drawable.
		/// </summary>
		void UpdateBitmap() {
			if (this._isDisposed) return;
			try {
				if (this.Control == null || string.IsNullOrEmpty(this.Element?.Source)) {
					this.Control?.SetImageDrawable(null);
					return;
				}

				this.drawable?.Dispose();
				// The Source string is resolved to a drawable through the renderer's Context.
				this.drawable = this.Context?.GetDrawable(this.Element.Source);

				this.mutateable?.Dispose();
				// Mutate gives this icon its own drawable state, so tinting does not change other
				// users of the same resource.
				this.mutateable = this.drawable?.Mutate();
				if (this.mutateable == null) {
					this.Control?.SetImageDrawable(null);
					return;
				}

				this.filter?.Dispose();
				// Foreground is both the multiply and the add color: a black pixel becomes the
				// color itself, for example (0,128,255), while white goes to (0,255,255) because
				// channels stop at 255.
				this.filter = new LightingColorFilter(
					this.Element.Foreground.ToAndroid(),
					this.Element.Foreground.ToAndroid());

				this.mutateable.SetColorFilter(this.filter);
				// The color filter leaves alpha alone, so the Foreground alpha is applied to the
				// whole drawable here.
				this.mutateable.Alpha = this.Element.Foreground.ToAndroid().A;
				// The element is then told its native size changed, so layout measures the new
				// image again.
				this.Control.SetImageDrawable(this.mutateable);
				((Xamarin.Forms.IVisualElementController)this.Element).NativeSizeChanged();
			} catch (Exception ex) {
				Messager.LogError("[THEMEDICON]", ex, "Unable to update bitmap");
			}
		}

		#endregion

		#region Element Handling

		protected override void OnElementChanged(ElementChangedEventArgs<ThemedIcon> e) {
			base.OnElementChanged(e);
			if (this.Control == null) {
				SetNativeControl(new ImageView(this.Context));
			}
			if (e.NewElement != null) {
				this.UpdateBitmap();
			}
		}

		protected override void OnElementPropertyChanged(
			object sender,
			System.ComponentModel.PropertyChangedEventArgs e) {
			base.OnElementPropertyChanged(sender, e);
			// Changes to Source and to Foreground both rebuild the drawable in full.
			if (e.PropertyName == ThemedIcon.SourceProperty.PropertyName) {
				this.UpdateBitmap();
			}
			else if (e.PropertyName == ThemedIcon.ForegroundProperty.PropertyName) {
				this.UpdateBitmap();
			}
		}

		#endregion
	}
}
