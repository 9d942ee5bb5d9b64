/*
 * Shows an error text next to the configured error image. Both values are wrapped in ValueProperty
 * objects that are filled before InitializeComponent runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Net.Shared.Property;
using ElvaTo.Core;

namespace ElvaTo.CustomControls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPage : ContentView {
        public ErrorPage(string error) {
            ErrorImage = new ValueProperty<ImageSource>(ImageConfig.ErrorImage);
            ErrorText = new ValueProperty<string>(error);

            InitializeComponent();
        }

        public ValueProperty<ImageSource> ErrorImage { get; set; }
        public ValueProperty<string> ErrorText { get; set; }
    }
}
