using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// List view that can be kept from scrolling on its own (IsScrollable false), for lists shown
	/// whole inside a scrolling page.
	/// </summary>
	public class SvStaticListView : ListView
	{
		public static readonly BindableProperty IsScrollableProperty = BindableProperty.Create(nameof(IsScrollable), typeof(bool), typeof(SvStaticListView), true);

		public bool IsScrollable
		{
			get { return (bool)GetValue(IsScrollableProperty); }
			set { SetValue(IsScrollableProperty, value); }
		}
	}
}
