/*
 * Xamarin.Forms effect that adds the show/hide password icon and its touch toggle to an EditText.
 * Controls of any other type are left unchanged.
 */
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace ElvaTo.Lib.Droid.Effects
{
    public class ShowHidePasswordEffect : PlatformEffect
    {

        protected override void OnAttached()
        {
            ConfigureControl();
        }

        protected override void OnDetached()
        {
        }

        private void ConfigureControl()
        {
            var editText = Control as EditText;
            editText?.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.show_pass, 0);
            editText?.SetOnTouchListener(new OnDrawableTouchListener());
        }
    }
}
