/*
 * A Grid that lays an overlay, a progress bar over the ProgressInfo text, on top of its other
 * children while progress is running.
 */
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Shows its children with a progress bar and the ProgressInfo text on top while Progress is
	/// between 0 and 1 (exclusive).
	/// </summary>
	public class ProgressView : Grid
	{
		/// <summary>
		/// A change to Progress or ProgressInfo calls Refresh, which updates the overlay.
		/// </summary>
		public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressView), 0d, propertyChanged: (b, o, n) => ((ProgressView)b).Refresh());

		public static readonly BindableProperty ProgressInfoProperty = BindableProperty.Create(nameof(ProgressInfo), typeof(string), typeof(ProgressView), propertyChanged: (b, o, n) => ((ProgressView)b).Refresh());

		public double Progress
		{
			get { return (double)GetValue(ProgressProperty); }
			set { SetValue(ProgressProperty, value); }
		}

		public string ProgressInfo
		{
			get { return (string)GetValue(ProgressInfoProperty); }
			set { SetValue(ProgressInfoProperty, value); }
		}

		readonly ProgressBar _bar = new ProgressBar();
		readonly Label _info = new Label { HorizontalTextAlignment = TextAlignment.Center };
		readonly StackLayout _overlay;

		public ProgressView()
		{
			_info.SetDynamicResource(Label.TextColorProperty, "Black01");
			_overlay = new StackLayout { Padding = 10, VerticalOptions = LayoutOptions.Center, Children = { _bar, _info } };
			Children.Add(_overlay);
			Refresh();
		}

		protected override void OnChildAdded(Element child)
		{
			base.OnChildAdded(child);
			// Children added after the overlay would otherwise cover it. Raising it keeps it on
			// top. The overlay itself is skipped, as is any call made before the overlay exists.
			if (_overlay != null && child != _overlay)
				RaiseChild(_overlay);
		}

		void Refresh()
		{
			// This guard covers calls that arrive before the constructor has built the overlay.
			if (_overlay == null)
				return;
			// A Progress of 0.4 shows the overlay; 0, 1 or any value outside that range hides it.
			_overlay.IsVisible = Progress > 0 && Progress < 1;
			_bar.Progress = Progress;
			_info.Text = ProgressInfo;
		}
	}
}
