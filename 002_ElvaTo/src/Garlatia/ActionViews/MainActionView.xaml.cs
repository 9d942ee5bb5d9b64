/*
 * Xamarin.Forms view whose layout comes from its paired XAML.
 */
using Xamarin.Forms;

namespace ElvaTo.Garlatia.ActionViews
{
	public partial class MainActionView : ContentView
	{
		public MainActionView()
		{
			// Builds the XAML-declared children, which must exist before use.
			InitializeComponent();
		}
	}
}
