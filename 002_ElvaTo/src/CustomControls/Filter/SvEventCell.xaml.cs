/*
 * Defines a list view cell whose layout comes from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.CustomControls.Filter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SvEventCell : ViewCell
    {
        public SvEventCell()
        {
            // Builds the XAML-declared views; named elements stay null before this call.
            InitializeComponent();
        }
    }
}
