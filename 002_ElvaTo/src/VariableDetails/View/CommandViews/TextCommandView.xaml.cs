/*
 * Shows a text command's entry and focuses it when the view appears. It hands value preparation to
 * TextCommandViewModel and returns null for any other binding context.
 */
using System;
using ElvaTo.VariableDetails.ViewModel.Command;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.CustomControls;
using ElvaTo.Interfaces;

namespace ElvaTo.VariableDetails.View.CommandViews
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class TextCommandView : CommandViewBase, IDisappearable
    {
        public TextCommandView()
        {
            InitializeComponent();
        }

        public TextCommandView(TextCommandViewModel viewModel)
        {
            InitializeComponent();
            this.BindingContext = viewModel;
        }
        public void OnAppearing()
        {
            entryText?.Focus();
        }

        /// <summary>
        /// Required by IDisappearable; nothing needs undoing when the view goes away.
        /// </summary>
        public void OnDisappearing()
        {
        }

        protected override object PrepareValue()
        {
			var bindingContext = BindingContext as TextCommandViewModel;
			return bindingContext?.PrepareValue();
        }

        void Entry_OnCompleted(System.Object sender, System.EventArgs e)
		{
            // Has the layout measure the view again once the entry is completed.
            this.InvalidateMeasure();
		}
    }
}
