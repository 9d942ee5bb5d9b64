/*
 * Code-behind for a reusable list header view whose layout is declared in XAML compiled at build
 * time.
 */
using ElvaTo.Core.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.CustomControls.Lists
{       
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewHeaderView : ContentView
    {

        public ListViewHeaderView()
        {
            // Builds the elements declared in the paired XAML, so named children exist only after
            // this call.
            InitializeComponent();
        }
    }    
}
