/*
 * Shows an event filter page whose layout comes from compiled XAML and whose data comes from a
 * view model supplied by the caller.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo.CustomControls.Lists;
using ElvaTo.Resources;

namespace ElvaTo.CustomControls.Filter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SvEventFilterPage : ContentPage
    {
        public SvEventFilterPage(SvEventFilterViewModel viewModel)
        {
            InitializeComponent();
            // Child elements inherit this context, so bindings declared in the XAML read from this
            // view model.
            BindingContext = viewModel;
        }
    }
}
