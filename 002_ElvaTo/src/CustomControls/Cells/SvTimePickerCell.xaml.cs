/*
 * A table cell whose date and time labels, when tapped, put focus on the cell's DatePicker and
 * TimePicker.
 */
using System;
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
    public partial class SvTimePickerCell : ViewCell
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(SvTimePickerCell), false, BindingMode.OneWay);

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public SvTimePickerCell()
        {
            // Runs before any binding is applied, so IsVisible still holds its default false and
            // Height becomes 40.
            Height = IsVisible ? 0 : 40;

            InitializeComponent();

            var dateTap = new TapGestureRecognizer();
            dateTap.Tapped += OnDateLabelTapped;
            DateLabel.GestureRecognizers.Add(dateTap);

            var timeTap = new TapGestureRecognizer();
            timeTap.Tapped += OnTimeLabelTapped;
            TimeLabel.GestureRecognizers.Add(timeTap);
        }

        private void OnDateLabelTapped(object sender, EventArgs e)
        {
            // Taps are ignored while the cell is disabled.
            if (!IsEnabled)
                return;

            // Focus changes are queued on the main thread because they touch UI controls.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Unfocusing first lets Focus take effect again when the picker already has focus,
                // for example on a second tap.
                if (DatePicker.IsFocused)
                    DatePicker.Unfocus();

                DatePicker.Focus();
            });
        }

        private void OnTimeLabelTapped(object sender, EventArgs e)
        {
            if (!IsEnabled)
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (TimePicker.IsFocused)
                    TimePicker.Unfocus();

                TimePicker.Focus();
            });
        }
    }
}
