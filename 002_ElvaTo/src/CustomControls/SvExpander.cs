/*
 * Shows a header and an optional content view as the stack's only children: the content is visible
 * only while IsExpanded, and each tap on the header flips IsExpanded. All four bindable properties
 * share one change callback into Refresh. Refresh recomputes orientation, child order, content
 * visibility and the header's tap hook from the current values, so the properties can be set in
 * any order.
 */
using System.Linq;
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Header that shows or hides Content on tap; Direction says on which side of the header the
	/// content opens.
	/// </summary>
	public class SvExpander : StackLayout
	{
		public enum ExpandDirection { Down, Up, Left, Right }

		public static readonly BindableProperty HeaderProperty = Create(nameof(Header), typeof(View), null);
		public static readonly BindableProperty ContentProperty = Create(nameof(Content), typeof(View), null);
		public static readonly BindableProperty IsExpandedProperty = Create(nameof(IsExpanded), typeof(bool), false);
		public static readonly BindableProperty DirectionProperty = Create(nameof(Direction), typeof(ExpandDirection), ExpandDirection.Down);

		/// <summary>
		/// The callback fires only when a value changes, so a bare instance has no children until
		/// Header or Content is assigned.
		/// </summary>
		static BindableProperty Create(string name, System.Type type, object value) =>
			BindableProperty.Create(name, type, typeof(SvExpander), value, propertyChanged: (b, o, n) => ((SvExpander)b).Refresh());

		public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
		public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
		public ExpandDirection Direction { get => (ExpandDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }

		readonly TapGestureRecognizer _tap = new TapGestureRecognizer();

		public SvExpander()
		{
			Spacing = 0;
			_tap.Tapped += (s, e) => IsExpanded = !IsExpanded;
		}

		void Refresh()
		{
			Orientation = Direction.IsVertical() ? StackOrientation.Vertical : StackOrientation.Horizontal;
			// The Contains check keeps repeated Refresh calls from attaching the shared recognizer
			// twice.
			if (Header != null && !Header.GestureRecognizers.Contains(_tap))
				Header.GestureRecognizers.Add(_tap);
			if (Content != null)
				Content.IsVisible = IsExpanded;
			// Null views are dropped: with Direction Up and no Content, the children are just the
			// header.
			var views = (Direction.IsRegularOrder() ? new[] { Header, Content } : new[] { Content, Header }).Where(v => v != null).ToList();
			// Children are rebuilt only when their set or order differs, so a toggle that only
			// changes visibility leaves them in place.
			if (!Children.SequenceEqual(views))
			{
				Children.Clear();
				foreach (var view in views)
					Children.Add(view);
			}
		}
	}
}
