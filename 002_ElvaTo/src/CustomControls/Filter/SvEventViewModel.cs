/*
 * One selectable filter entry: its description, image path, selected and enabled flags are each
 * wrapped in a ValueProperty for binding, while the event code stays a bare object.
 */
using Net.Shared.Property;

namespace ElvaTo.CustomControls.Filter
{
	public class SvEventViewModel
	{
		public ValueProperty<string> ImagePath { get; set; }
	
		public ValueProperty<string> Description { get; set; }
		
		public ValueProperty<bool> Selected { get; set; }
		
		public ValueProperty<bool> Enabled { get; set; }
        
		/// <summary>
		/// A plain auto-property, so this class signals nothing when it is reassigned.
		/// </summary>
		public object EventCode { get; set; }
		
		public SvEventViewModel (string description, string imagePath, bool selected, bool enabled, object eventCode)
		{
			ImagePath = new ValueProperty<string> (imagePath);
            Description = new ValueProperty<string>(description);
            Selected = new ValueProperty<bool> (selected);
            Enabled = new ValueProperty<bool>(enabled);
            this.EventCode = eventCode;
		}
	}
}
