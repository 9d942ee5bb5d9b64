/*
 * Aligns an Android Picker's text to the end and clears its native background, swallowing any
 * exception this styling raises.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace ElvaTo.Lib.Droid.Renderers
{
    public class SvPickerRenderer : PickerRenderer
    {
        public SvPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            // There is nothing to style until the base renderer has created the native control.
            if (Control == null)
                return;
            try {
                Control.Gravity = GravityFlags.End;
                Control.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
                // View.SetForegroundGravity is only available from API level 23, so older devices
                // skip it.
                if ((int)Build.VERSION.SdkInt >= 23)
                    Control.SetForegroundGravity(GravityFlags.End);
            } catch {
                // we can't do much but don't let it crash
            }
        }
    }
}
