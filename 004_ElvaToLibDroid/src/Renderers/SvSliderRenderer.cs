/*
 * Tints the native slider's progress track and thumb with AppHexColors.Theme40 whenever a new
 * element is attached.
 */
using AndroidX.Core.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ElvaTo.Helpers;

namespace ElvaTo.Lib.Droid.Renderers
{
    public class SvSliderRenderer : SliderRenderer
    {
        public SvSliderRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);
            // Returns early until the base renderer has created the native control.
            if (Control == null)
                return;
            // SrcIn keeps each drawable's alpha, and so its shape, and replaces its colour with
            // the tint.
            Control.ProgressDrawable.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(Xamarin.Forms.Color.FromHex(AppHexColors.Theme40).ToAndroid(), AndroidX.Core.Graphics.BlendModeCompat.SrcIn));
            Control.Thumb.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(Xamarin.Forms.Color.FromHex(AppHexColors.Theme40).ToAndroid(), AndroidX.Core.Graphics.BlendModeCompat.SrcIn));
        }
    }
}
