/*
 * A list cell whose whole layout comes from its XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicKeyValueCell : ViewCell
    {
        public BasicKeyValueCell()
        {
            // Builds the child views declared in XAML; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
