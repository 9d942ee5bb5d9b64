/*
 * Styles the native Android text box of an Entry with a transparent background, the element's
 * TextColor for the text and, at half alpha, for the hint. It also switches the numeric keyboard
 * to signed decimal input and maps the automation id.
 */
using Android.Content;
using ElvaTo.CustomControls;
using ElvaTo.Lib.Droid.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace ElvaTo.Lib.Droid.Renderers
{
    public class SvEntryRenderer : EntryRenderer
    {
        public SvEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null && e.NewElement != null)
            {
                Control?.SetBackgroundColor(Color.Transparent);
                Control?.SetTextColor(e.NewElement.TextColor.ToAndroid());
                // The hint keeps the same RGB with alpha 0.5, so a TextColor of (1, 0, 0, 1) gives
                // a hint of (1, 0, 0, 0.5).
                Control?.SetHintTextColor(new Xamarin.Forms.Color(e.NewElement.TextColor.R, e.NewElement.TextColor.G, e.NewElement.TextColor.B, .5).ToAndroid());
                // With the numeric keyboard, the box accepts a minus sign and a decimal point as
                // well as digits.
                if (e.NewElement.Keyboard == Keyboard.Numeric)
                    Control.InputType = Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.ClassNumber;

                IdHelper.MapAutomationId(Control, e.NewElement);
            }
        }
    }
}
