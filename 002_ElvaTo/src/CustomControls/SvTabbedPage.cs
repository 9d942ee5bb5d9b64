using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Tabbed page whose tab bar the platform renderer hides while HideTabs is true.
	/// </summary>
	public class SvTabbedPage : TabbedPage
	{
		public static readonly BindableProperty HideTabsProperty = BindableProperty.Create(nameof(HideTabs), typeof(bool), typeof(SvTabbedPage), false);

		public bool HideTabs
		{
			get { return (bool)GetValue(HideTabsProperty); }
			set { SetValue(HideTabsProperty, value); }
		}
	}
}
