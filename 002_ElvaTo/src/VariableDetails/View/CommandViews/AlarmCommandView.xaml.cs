/*
 * Code-behind that builds the alarm command layout, binds it to its view model and implements both
 * lifecycle hooks with empty bodies.
 */
using Xamarin.Forms;
using ElvaTo.VariableDetails.ViewModel.Command;
using SQLite;
using ElvaTo.Core;
using ElvaTo.Interfaces;

namespace ElvaTo.VariableDetails.View.CommandViews
{
    public partial class AlarmCommandView : CommandViewBase, IDisappearable
    {
        public AlarmCommandView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so the controls exist before the binding context is set.
        /// </summary>
        public AlarmCommandView(AlarmCommandViewModel viewModel) : this()
        {
            this.BindingContext = viewModel;
        }

        public void OnAppearing()
        {
        }

        public void OnDisappearing()
        {
        }
    }
}
