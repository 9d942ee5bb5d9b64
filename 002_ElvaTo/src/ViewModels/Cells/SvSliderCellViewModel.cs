/*
 * Keeps a slider cell's title, lower bound, upper bound and current value, each in its own
 * ValueProperty built from the constructor arguments.
 */
using Net.Shared.Property;

namespace ElvaTo.ViewModels.Cells
{
    public class SvSliderCellViewModel
    {
        public ValueProperty<string> Title { get; set; }
        public ValueProperty<double> Value { get; set; }
        public ValueProperty<double> MaxValue { get; set; }
        public ValueProperty<double> MinValue { get; set; }

        /// <summary>
        /// Arguments are stored as given, and no ordering among minVal, initVal and maxVal is
        /// enforced here.
        /// </summary>
        public SvSliderCellViewModel(string title, double minVal, double maxVal, double initVal)
        {
            Title = new ValueProperty<string>(title);
            MinValue = new ValueProperty<double>(minVal);
            MaxValue = new ValueProperty<double>(maxVal);
            Value = new ValueProperty<double>(initVal);
        }
    }
}
