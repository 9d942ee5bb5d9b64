/*
 * A filter view model that holds an event list and an integer minimum and maximum. It also keeps
 * display labels such as "LabelMinimum text = 5", which are rebuilt each time either bound value
 * changes.
 */
using System.Collections.ObjectModel;
using Net.Shared.Property;

namespace ElvaTo.CustomControls.Filter
{
	public class SvEventFilterViewModel
	{
		public ObservableCollection<SvEventViewModel> Events { get; set; }
		public ValueProperty<int> Minimum { get; set; }
		public ValueProperty<int> Maximum { get; set; }
		public ValueProperty<string> MinimumValue { get; set; }
		public ValueProperty<string> MaximumValue { get; set; }
		/// <summary>
		/// The constructor never sets this, so it stays false until something assigns it.
		/// </summary>
		public bool AllowFiltering { get; set; }
				
		public SvEventFilterViewModel (ObservableCollection<SvEventViewModel> events, int minimum, int maximum)
		{
			Events = events;
			Minimum = new ValueProperty<int> (minimum);
			Maximum = new ValueProperty<int> (maximum);
			// The labels are formatted here so they have text before either value first changes.
			// The handlers below keep them matching the current numbers.
			MinimumValue = new ValueProperty<string> (string.Format("{0} = {1}", Resources.AppResources.LabelMinimum, Minimum.Value));
			MaximumValue = new ValueProperty<string> (string.Format("{0} = {1}", Resources.AppResources.LabelMaximum, Maximum.Value));
			Minimum.PropertyChanged += (sender, args) => MinimumValue.Value = string.Format("{0} = {1}", Resources.AppResources.LabelMinimum, Minimum.Value);
			Maximum.PropertyChanged += (sender, args) => MaximumValue.Value = string.Format("{0} = {1}", Resources.AppResources.LabelMaximum, Maximum.Value);
		}
	}
}
