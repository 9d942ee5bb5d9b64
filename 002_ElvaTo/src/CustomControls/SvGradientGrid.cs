/*
 * Carries gradient settings on a grid that otherwise lays out its children as usual; drawing the
 * gradient is left to a platform renderer reading these three bindable properties.
 */
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Grid whose platform renderer paints a gradient from StartColor to EndColor along
	/// Orientation under its children.
	/// </summary>
	public class SvGradientGrid : Grid
	{
		/// <summary>
		/// Defaults are Color.Default for both colours and Horizontal for Orientation; setting them
		/// triggers no layout or redraw from this class itself.
		/// </summary>
		public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(SvGradientGrid), Color.Default);

		public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(SvGradientGrid), Color.Default);

		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(SvGradientGrid), StackOrientation.Horizontal);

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
