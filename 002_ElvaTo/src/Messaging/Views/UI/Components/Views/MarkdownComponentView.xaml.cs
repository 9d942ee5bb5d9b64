/*
 * Shows a MarkdownComponent's text in a markdown view with transparent backgrounds, and re-applies
 * the theme on every app-wide theme change until Dispose detaches from that static event.
 */
using ElvaTo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Messaging.Views.UI.Components.Models;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarkdownComponentView : ComponentViewBase, System.IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Null when BindingContext is not a MarkdownComponent.
        /// </summary>
        protected MarkdownComponent Context => BindingContext as MarkdownComponent;

        public MarkdownComponentView()
        {
            InitializeComponent();

            // The static event holds this view until Dispose removes the handler.
            AppHexColors.ThemeChanged += AppHexColors_ThemeChanged;
        }

        private void AppHexColors_ThemeChanged(object sender, System.EventArgs e)
        {
            // A theme change already being raised may still reach a disposed view, so a disposed view
            // must ignore theme changes.
            if (_disposed || mdView == null)
            {
                return;
            }

            mdView.UpdateTheme();
            mdView.Theme.BackgroundColor = Color.Transparent;
            mdView.BackgroundColor = Color.Transparent;
        }

        protected override void InitComponent()
        {
            mdView.UpdateTheme();
            mdView.Theme.BackgroundColor = Color.Transparent;
            mdView.BackgroundColor = Color.Transparent;
            // Requires BindingContext to be a MarkdownComponent by this point, since Context is
            // dereferenced directly.
            mdView.Markdown = Context.Text;
        }

        public void Dispose()
        {
            _disposed = true;
            AppHexColors.ThemeChanged -= AppHexColors_ThemeChanged;
        }
    }
}
