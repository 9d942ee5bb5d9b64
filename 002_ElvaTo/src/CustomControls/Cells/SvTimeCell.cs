using System;

namespace ElvaTo.CustomControls.Cells
{
	/// <summary>
	/// SvDateTimeCell for a time of day; limits outside one day are cut to it.
	/// </summary>
	public class SvTimeCell : SvDateTimeCell
	{
		public new event Action<TimeSpan> ValueChanged;

		public SvTimeCell()
		{
			HasDate = false;
			base.ValueChanged += value => ValueChanged?.Invoke(value.TimeOfDay);
		}

		public new TimeSpan Value { get => base.Value.TimeOfDay; set => base.Value = Today(value); }

		public new TimeSpan Minimum { get => base.Minimum.TimeOfDay; set => base.Minimum = Today(value); }

		public new TimeSpan Maximum { get => base.Maximum.TimeOfDay; set => base.Maximum = Today(value); }

		static DateTime Today(TimeSpan time) =>
			DateTime.Today + (time < TimeSpan.Zero ? TimeSpan.Zero : time >= TimeSpan.FromDays(1) ? TimeSpan.FromDays(1) - TimeSpan.FromTicks(1) : time);
	}
}
