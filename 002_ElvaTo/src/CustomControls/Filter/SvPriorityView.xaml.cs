/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ElvaTo.CustomControls.Filter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SvPriorityView : ContentView
	{
        public SvPriorityView()
		{
			// Builds the XAML-defined child elements, which exist only after this call.
			InitializeComponent ();
		}
	}
}
