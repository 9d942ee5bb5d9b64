/*
 * Draws a linear gradient behind an SvGradientGrid's children. OnElementChanged copies the colours
 * and orientation into properties. DispatchDraw then rebuilds the gradient from them on every pass
 * and fills the canvas before the children are drawn, so the children appear on top.
 */
using Android.Content;
using Android.Graphics;
using ElvaTo.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ALinearGradient = Android.Graphics.LinearGradient;
using Canvas = Android.Graphics.Canvas;
using Shader = Android.Graphics.Shader;
using Color = Xamarin.Forms.Color;

namespace ElvaTo.Lib.Droid.Renderers
{
    public class SvGradientGridRenderer : ViewRenderer
    {
        private Color StartColor { get; set; }
        private Color EndColor { get; set; }
        private StackOrientation Orientation { get; set; } = StackOrientation.Horizontal;


        public SvGradientGridRenderer(Context context) : base(context)
        {
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            // A horizontal gradient runs from (0, 0) to (Width, 0), otherwise from (0, 0) to (0,
            // Height); with Width 300, StartColor sits at x 0 and EndColor at x 300.
            var gradient = new ALinearGradient(0, 0,
                Orientation == StackOrientation.Horizontal ? Width : 0,
                Orientation == StackOrientation.Horizontal ? 0 : Height,
                StartColor.ToAndroid(),
                EndColor.ToAndroid(),
                Shader.TileMode.Mirror);

            var paint = new Paint {
                Dither = true
            };
            paint.SetShader(gradient);
            canvas.DrawPaint(paint);
            base.DispatchDraw(canvas);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);
            // Only SvGradientGrid elements update the values; other elements leave the previous
            // ones in place.
            if (e.NewElement is SvGradientGrid gradientView)
            {
                StartColor = gradientView.StartColor;
                EndColor = gradientView.EndColor;
                Orientation = gradientView.Orientation;
            }
        }
    }
}
