/*
 * Only stores a gradient's start colour, end colour and direction as bindable properties on a
 * frame; no painting happens here, so the values take effect only where a platform renderer reads
 * them.
 */
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Frame whose background the platform renderer paints as a gradient from StartColor to
	/// EndColor along Orientation.
	/// </summary>
	public class SvGradientFrame : Frame
	{
		/// <summary>
		/// No change callback is registered on these properties; both colours start as
		/// Color.Default and Orientation starts as Horizontal.
		/// </summary>
		public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(SvGradientFrame), Color.Default);

		public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(SvGradientFrame), Color.Default);

		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(SvGradientFrame), StackOrientation.Horizontal);

		public Color StartColor
		{
			get { return (Color)GetValue(StartColorProperty); }
			set { SetValue(StartColorProperty, value); }
		}

		public Color EndColor
		{
			get { return (Color)GetValue(EndColorProperty); }
			set { SetValue(EndColorProperty, value); }
		}

		public StackOrientation Orientation
		{
			get { return (StackOrientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}
	}
}
