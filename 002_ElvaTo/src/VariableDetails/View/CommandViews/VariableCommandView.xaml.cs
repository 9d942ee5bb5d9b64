/*
 * A plain content view whose layout lives entirely in its XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.VariableDetails.View.CommandViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VariableCommandView : ContentView
    {
        public VariableCommandView()
        {
            InitializeComponent();
        }
    }
}
