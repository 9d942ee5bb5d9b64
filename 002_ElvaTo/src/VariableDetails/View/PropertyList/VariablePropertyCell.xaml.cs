/*
 * Code-behind for a XAML-compiled list cell showing one variable property, whose constructor only
 * loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ElvaTo.CustomControls;
namespace ElvaTo.VariableDetails.View.PropertyList {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VariablePropertyCell : ViewCell {



		public VariablePropertyCell() {
			InitializeComponent ();
		}



	}


}
