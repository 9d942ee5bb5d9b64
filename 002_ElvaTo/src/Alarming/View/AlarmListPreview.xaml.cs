/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace ElvaTo.Alarming.View
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class AlarmListPreview : global::Xamarin.Forms.ContentView
    {
        public AlarmListPreview()
        {
            // Builds the XAML-declared children; they do not exist before this call.
            InitializeComponent();
        }
    }
}
