/*
 * Code-behind for a StatusView subclass whose layout comes entirely from compiled XAML.
 */
using ElvaTo.Core.Converters;
using ElvaTo.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Alarming.Inbox.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InboxContentView : StatusView
    {
        public InboxContentView()
        {
            // Loads the XAML-declared elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
