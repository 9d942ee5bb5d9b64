/*
 * Tints an Android ImageView with the colour given by the shared TintImageEffect attached to the
 * element. It does nothing if that effect is missing or the control is not an ImageView.
 */
using Android.Graphics;
using Android.Widget;
using ElvaTo.CustomControls.Effects;
using System.Linq;
using Xamarin.Forms.Platform.Android;

namespace ElvaTo.Lib.Droid.Effects
{
    public class TintImageEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                var effect = Element.Effects.OfType<CustomControls.Effects.TintImageEffect>().FirstOrDefault();
                if (effect == null || !(Control is ImageView imageView))
                {
                    return;
                }

                // SrcIn mode paints the tint colour only where the image has pixels, keeping the
                // image's transparency.
                var filter = new PorterDuffColorFilter(effect.TintColor.ToAndroid(), PorterDuff.Mode.SrcIn);
                imageView.SetColorFilter(filter);
            }
            catch { }
        }

        protected override void OnDetached()
        {
        }
    }
}
