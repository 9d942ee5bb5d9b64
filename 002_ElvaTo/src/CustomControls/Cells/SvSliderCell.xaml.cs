/*
 * Code-behind for a slider cell whose entry box mirrors the view model's integer value. Slider
 * moves rewrite the box text, and finishing the box writes an in-range number back to the view
 * model, or else restores the shown value.
 */
using System;
using ElvaTo.Core;
using ElvaTo.ViewModels.Cells;
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
	public partial class SvSliderCell
	{
		public EventHandler<double> ValueChanged;

		public SvSliderCellViewModel ViewModel { get; private set; }

		public SvSliderCell(SvSliderCellViewModel viewModel)
		{
			ViewModel = viewModel;

			Height = 80;
			BindingContext = ViewModel;

			InitializeComponent();

			EntryBox.Text = ViewModel.Value.Value.ToString("N0");
		}

		private void Slider_OnValueChanged(object sender, ValueChangedEventArgs e)
		{
			if(EntryBox != null)
				EntryBox.Text = e.NewValue.ToString("N0");
		}

		private void Entry_OnCompleted(object sender, EventArgs e)
		{
			var entry = sender as Xamarin.Forms.Entry;

			if (entry == null) return;

			var isNum = double.TryParse(entry.Text, out var val);
			// Bounds are inclusive and a fraction is truncated, so 12.7 stores 12. Unparsable or
			// out-of-range text leaves the value unchanged, and the next line then resets the box.
			if (isNum && ViewModel.MinValue.Value <= val && val <= ViewModel.MaxValue.Value)
				ViewModel.Value.Value = (int)val;
			entry.Text = ViewModel.Value.Value.ToString("N0");
		}
	}
}
