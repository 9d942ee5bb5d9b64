/*
 * Code-behind for a separator view that builds its XAML layout and exposes its binding context
 * typed as a SeparatorComponent.
 */
using ElvaTo.Messaging.Views.UI.Components.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeparatorComponentView : ComponentViewBase
    {
        /// <summary>
        /// Yields null when the binding context is not a SeparatorComponent.
        /// </summary>
        protected SeparatorComponent Context => this.BindingContext as SeparatorComponent;

        public SeparatorComponentView()
		{
            this.InitializeComponent();
        }
    }
}
