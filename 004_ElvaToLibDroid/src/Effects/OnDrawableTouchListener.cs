/*
 * Toggles password masking in an EditText when a finger lifts over its end-side icon. Each toggle
 * also swaps the icon between the show_pass and hide_pass drawables.
 */
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace ElvaTo.Lib.Droid.Effects
{
    public class OnDrawableTouchListener : Object, View.IOnTouchListener
    {

        public bool OnTouch(View? v, MotionEvent? e)
        {
            if (v is EditText && e.Action == MotionEventActions.Up)
            {
                var editText = (EditText)v;

                // Index 2 is the right-hand compound drawable. For example, with Right = 500 and
                // an icon 48 pixels wide, a lift at RawX 452 or more counts as a tap on the icon.
                if (e.RawX >= (editText.Right - editText.GetCompoundDrawables()[2].Bounds.Width()))
                {
                    // A null transformation method means the text is currently shown as plain
                    // text, so masking is applied.
                    if (editText.TransformationMethod == null)
                    {
                        editText.TransformationMethod = PasswordTransformationMethod.Instance;
                        editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.show_pass, 0);
                    }
                    else
                    {
                        editText.TransformationMethod = null;
                        editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.hide_pass, 0);
                    }
                    // Consuming the event here stops the tap from also being handled by the
                    // EditText. Any other touch returns false and passes through.
                    return true;
                }
            }
            return false;
        }

    }
}
