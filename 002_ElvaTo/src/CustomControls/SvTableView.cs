using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Settings table; its look comes from the platform renderer. ScrollEnabled false lets the
	/// table grow with its rows inside a page that scrolls.
	/// </summary>
	public class SvTableView : TableView
	{
		public static readonly BindableProperty ScrollEnabledProperty = BindableProperty.Create(nameof(ScrollEnabled), typeof(bool), typeof(SvTableView), true);

		public bool ScrollEnabled
		{
			get => (bool)GetValue(ScrollEnabledProperty);
			set => SetValue(ScrollEnabledProperty, value);
		}
	}
}
