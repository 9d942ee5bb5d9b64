/*
 * Paints an SvGradientFrame's background with a two-colour linear GradientDrawable running from
 * StartColor to EndColor. It runs left to right for horizontal orientation and top to bottom
 * otherwise. The drawable is rebuilt on each element change, the previous one is disposed first,
 * and the current one is disposed with the renderer.
 */
using Android.Content;
using Android.Graphics.Drawables;
using ElvaTo.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ALinearGradient = Android.Graphics.LinearGradient;
using Shader = Android.Graphics.Shader;

namespace ElvaTo.Lib.Droid.Renderers
{
    public class SvGradientFrameRenderer : ViewRenderer
    {
        private GradientDrawable gradientDrawable;

        public SvGradientFrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            // Other element types keep whatever background was set before.
            if (e.NewElement is SvGradientFrame frameGradientContainer)
            {
                gradientDrawable?.Dispose();
                gradientDrawable = new GradientDrawable(
                frameGradientContainer.Orientation == StackOrientation.Horizontal ? GradientDrawable.Orientation.LeftRight : GradientDrawable.Orientation.TopBottom,
                new int[] { frameGradientContainer.StartColor.ToAndroid().ToArgb(), frameGradientContainer.EndColor.ToAndroid().ToArgb() });
                this.SetBackground(gradientDrawable);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing) gradientDrawable?.Dispose();
        }

    }
}
