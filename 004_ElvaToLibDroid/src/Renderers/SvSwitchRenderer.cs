/*
 * Colours a Switch's thumb by state: AppHexColors.Theme30 when checked and MediumGrey06 otherwise.
 * UpdateColor runs when an element is attached, on each Toggled event of the current element, and
 * on the static AppHexColors.ThemeChanged event. That event is subscribed in the constructor and
 * removed in Dispose.
 */
using Android.Content;
using AndroidX.Core.Graphics;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace ElvaTo.Lib.Droid.Renderers
{
    public class SvSwitchRenderer : SwitchRenderer
    {
        /// <summary>
        /// Set in Dispose so that a ThemeChanged or Toggled event arriving afterwards leaves the
        /// native control alone.
        /// </summary>
        private bool disposed;
        public SvSwitchRenderer(Context context) : base(context)
        {
            AppHexColors.ThemeChanged += AppHexColors_ThemeChanged;
        }

        protected override void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<global::Xamarin.Forms.Switch> e)
        {
            base.OnElementChanged(e);
            // The handler moves from the old element to the new one, so only the attached Switch
            // drives recolouring.
            if (e.OldElement != null) {
                e.OldElement.Toggled -= _switch_Toggled;
            }
            if (e.NewElement != null) {
                e.NewElement.Toggled += _switch_Toggled;
            }

            UpdateColor();
        }

        void _switch_Toggled(object sender, ToggledEventArgs e)
        {
            UpdateColor();
        }

        void AppHexColors_ThemeChanged(object sender, System.EventArgs e)
        {
            UpdateColor();
        }

	    void UpdateColor()
        {
            if (Control == null || disposed) return;
            try {
                // SrcAtop paints the tint over the thumb's drawn pixels. A null ThumbDrawable
                // skips the call, and any exception is swallowed.
                Control.ThumbDrawable?.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(Control.Checked ? Xamarin.Forms.Color.FromHex(AppHexColors.Theme30).ToAndroid() : Xamarin.Forms.Color.FromHex(AppHexColors.MediumGrey06).ToAndroid(), AndroidX.Core.Graphics.BlendModeCompat.SrcAtop));

            } catch {

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                disposed = true;
                AppHexColors.ThemeChanged -= AppHexColors_ThemeChanged;
            }
            base.Dispose(disposing);
        }	
    }
}
