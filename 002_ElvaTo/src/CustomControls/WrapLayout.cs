/*
 * Packs visible children along the main axis (width when Horizontal, height when Vertical) and
 * starts a new line once the next child would pass the limit. Measuring and placing share one
 * Arrange routine, so the size reported in OnMeasure matches the positions used in LayoutChildren.
 * Changing Orientation or Spacing invalidates the layout.
 */
using System;
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Lays children out in a row (or column) and starts a new one when the space runs out.
	/// </summary>
	public class WrapLayout : Layout<View>
	{
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(WrapLayout), StackOrientation.Horizontal, propertyChanged: (b, o, n) => ((WrapLayout)b).InvalidateLayout());

		public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(WrapLayout), 6d, propertyChanged: (b, o, n) => ((WrapLayout)b).InvalidateLayout());

		public StackOrientation Orientation
		{
			get { return (StackOrientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		public double Spacing
		{
			get { return (double)GetValue(SpacingProperty); }
			set { SetValue(SpacingProperty, value); }
		}

		/// <summary>
		/// Places the visible children from (x, y) within width and height, or only measures when
		/// place is false, and returns the size used.
		/// </summary>
		Size Arrange(double x, double y, double width, double height, bool place)
		{
			var horizontal = Orientation == StackOrientation.Horizontal;
			var limit = horizontal ? width : height;
			// main is the offset within the current line, cross is the offset of that line, line
			// is its thickest child, and usedMain is the longest line so far.
			double main = 0, cross = 0, line = 0, usedMain = 0;
			foreach (var child in Children)
			{
				if (!child.IsVisible)
					continue;
				var size = child.Measure(width, height, MeasureFlags.IncludeMargins).Request;
				var childMain = horizontal ? size.Width : size.Height;
				var childCross = horizontal ? size.Height : size.Width;
				// Spacing counts toward the fit: with limit 100 and Spacing 6, two 50-wide
				// children give 56 + 50 = 106, so the second one wraps. The main > 0 check keeps
				// one child per line even when that child alone exceeds the limit.
				if (main > 0 && main + childMain > limit)
				{
					cross += line + Spacing;
					main = line = 0;
				}
				if (place)
					LayoutChildIntoBoundingRegion(child, horizontal
						? new Rectangle(x + main, y + cross, childMain, childCross)
						: new Rectangle(x + cross, y + main, childCross, childMain));
				main += childMain + Spacing;
				// Drops the trailing spacing after the last child of the line.
				usedMain = Math.Max(usedMain, main - Spacing);
				line = Math.Max(line, childCross);
			}
			return horizontal ? new Size(usedMain, cross + line) : new Size(cross + line, usedMain);
		}

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			// With an infinite constraint the limit stays infinite, so every child stays on one
			// line.
			var size = Arrange(0, 0, widthConstraint - Padding.HorizontalThickness, heightConstraint - Padding.VerticalThickness, false);
			return new SizeRequest(new Size(size.Width + Padding.HorizontalThickness, size.Height + Padding.VerticalThickness));
		}

		protected override void LayoutChildren(double x, double y, double width, double height) =>
			Arrange(x, y, width, height, true);
	}
}
