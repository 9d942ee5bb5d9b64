using System;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// A time range chosen in SvTimeFrameView; Running means the range follows the current time.
	/// </summary>
	public class TimeframeChangedArgs : EventArgs
	{
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public bool Running { get; set; }
		public double PeriodMinutes { get; set; }
	}
}
