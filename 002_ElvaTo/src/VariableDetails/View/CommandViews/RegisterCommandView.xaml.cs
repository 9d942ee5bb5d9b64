/*
 * Keeps a slider and a text entry in step with a RegisterCommandViewModel's value to set, and
 * sends user edits from either control back through the view model's SetValue. When the binding
 * context becomes such a view model, the slider's range is copied from Minimum and Maximum, and
 * handlers are attached so that later changes to the value refresh both controls. Two flags,
 * changingSlider and changingText, break the feedback loop. While one control writes into the view
 * model, its own refresh is skipped, so the control being moved or typed into is not overwritten.
 * The base class gets the value to send through PrepareValue.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ElvaTo.VariableDetails.ViewModel.Command;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.VariableDetails.View.CommandViews
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class RegisterCommandView : CommandViewBase
    {
        /// <summary>
        /// True while the slider is being written to or is pushing its value into the view model;
        /// RefreshSlider returns early and SvSlider_ValueChanged ignores events while it is set.
        /// </summary>
        private bool changingSlider;
        /// <summary>
        /// The same guard for the entry, used by RefreshText and both entry handlers.
        /// </summary>
        private bool changingText;

        public RegisterCommandView()
        {
            InitializeComponent();
        }

        public RegisterCommandView(RegisterCommandViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }

        protected override void OnBindingContextChanged()
        {
            var viewModel = BindingContext as RegisterCommandViewModel;

            if (viewModel != null)
            {
                svSlider.Maximum = viewModel.Maximum.Value;
                svSlider.Minimum = viewModel.Minimum.Value;

                // Because this is attached before RefreshSlider runs, the Value write there raises
                // this handler, which changingSlider makes a no-op.
                svSlider.ValueChanged += SvSlider_ValueChanged;
                RefreshSlider();
                RefreshText();
                // Any ValueToSet change, including those made by SetValue from the controls,
                // refreshes both controls; the one that is the source is skipped by its own flag.
                viewModel.ValueToSet.PropertyChanged += (object sender, PropertyChangedEventArgs args) => 
				{ 
					RefreshSlider();
                    RefreshText();
				};
				// Lets the slider's range follow later changes to the view model's bounds.
				viewModel.Maximum.PropertyChanged += (object sender, PropertyChangedEventArgs args) => 
				{  
                    svSlider.Maximum = viewModel.Maximum.Value;
				};
                viewModel.Minimum.PropertyChanged += (object sender, PropertyChangedEventArgs args) =>
                { 
                    svSlider.Minimum = viewModel.Minimum.Value;
				};
            }

            base.OnBindingContextChanged();
        }

        private void RefreshSlider()
        {
            if (changingSlider) return;
            var viewModel = BindingContext as RegisterCommandViewModel;
            if (viewModel == null) return;
            try
            {
                changingSlider = true;
                svSlider.Value = viewModel.ValueToSet.Value;
            }
            finally
            {
                changingSlider = false;
            }
        }

        /// <summary>
        /// Shows FormattedValueToSet rather than the raw number; the flag is reset in finally even
        /// if the assignment throws.
        /// </summary>
        private void RefreshText()
        {
            if (changingText) return;
            var viewModel = BindingContext as RegisterCommandViewModel;
            if (viewModel == null) return;
            try
            {
                changingText = true;
                ValueEntry.Text = viewModel.FormattedValueToSet.Value;
            }
            finally
            {
                changingText = false;
            }
        }

        /// <summary>
        /// Returns null when the binding context is not a RegisterCommandViewModel.
        /// </summary>
        protected override object PrepareValue()
        {
			var bindingContext = BindingContext as RegisterCommandViewModel;
			return bindingContext?.PrepareValue();
        }

        /// <summary>
        /// Stepping is left to the view model; the resulting ValueToSet change refreshes both
        /// controls.
        /// </summary>
        private void Decrease_OnClicked(object sender, EventArgs e)
        {
			var bindingContext = BindingContext as RegisterCommandViewModel;
            bindingContext?.Decrease();
        }

        private void Increase_OnClicked(object sender, EventArgs e)
        {
			var bindingContext = BindingContext as RegisterCommandViewModel;
			bindingContext?.Increase();
		}

        private void SvSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (!changingSlider)
            {
                var viewModel = BindingContext as RegisterCommandViewModel;

                if (viewModel != null)
                {
                    try
                    {
                        // Set before SetValue so that the ValueToSet change it raises refreshes
                        // only the text, not the slider being dragged.
                        changingSlider = true;
                        viewModel.SetValue(svSlider.Value);
                    }
                    finally
                    {
                        changingSlider = false;
                    }
                }
            }
        }

        private void ValueEntry_OnCompleted(object sender, EventArgs e)
        {
            if (!changingText)
            {
                var viewModel = BindingContext as RegisterCommandViewModel;

                if (viewModel != null)
                {
                    try
                    {
                        changingText = true;
                        double value;
                        // Parsing uses the invariant culture with NumberStyles.Float, so "1.5" and
                        // "1e3" parse but "1,5" fails.
                        if (!Double.TryParse(((InputView)sender)?.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            // On unparsable text the current value is kept: with Minimum 0 and
                            // value 40, ValueToSet is set to 0 through SilentSet, then
                            // SetValue(40) applies 40 again.
                            value = viewModel.ValueToSet.Value;
                            viewModel.ValueToSet.SilentSet(viewModel.Minimum.Value);
                        }
                        viewModel.SetValue(value);
                    }
                    finally
                    {
                        changingText = false;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the value live while typing, but only when the text parses; empty text or a lone
        /// "-" fails TryParse and leaves the value unchanged.
        /// </summary>
        private void ValueEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!changingText)
            {
                var viewModel = BindingContext as RegisterCommandViewModel;
                if (viewModel != null)
                {
                    double value;
                    try
                    {
                        changingText = true;
                        if (Double.TryParse(((InputView)sender)?.Text, NumberStyles.Float,
                            CultureInfo.InvariantCulture,
                            out value))
                        {
                            viewModel.SetValue(value);
                        }
                    }
                    finally
                    {
                        changingText = false;
                    }
                }
            }
        }
    }
}
