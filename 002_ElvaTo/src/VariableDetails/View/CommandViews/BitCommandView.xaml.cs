/*
 * Code-behind that builds the bit command layout and, when given a BitCommandViewModel, sets it as
 * the binding context after the controls exist.
 */
using Xamarin.Forms;
using ElvaTo.VariableDetails.ViewModel.Command;
using SQLite;
using ElvaTo.Core;

namespace ElvaTo.VariableDetails.View.CommandViews
{
    public partial class BitCommandView : CommandViewBase
    {

        public BitCommandView()
        {
            InitializeComponent();
        }

        public BitCommandView(BitCommandViewModel viewModel) : this()
        {
            this.BindingContext = viewModel;
        }

    }
}
