/*
 * Keeps a picker's title, a date and a time of day in separate ValueProperty wrappers; SetTime
 * updates both, and SelectedDateTime joins Date's day with Time.
 */
using Net.Shared.Property;
using System;

namespace ElvaTo.ViewModels.Cells
{
    public class SvTimePickerViewModel
    {
        public ValueProperty<string> Title { get; set; }
        public ValueProperty<DateTime> Date { get; set; }
        public ValueProperty<TimeSpan> Time { get; set; }
        public SvTimePickerViewModel(string title, DateTime date)
        {
            Date = new ValueProperty<DateTime>(date);
            Title = new ValueProperty<string>(title);
            // Seconds are dropped here, so a date at 14:35:50 gives a Time of 14:35:00.
            Time = new ValueProperty<TimeSpan>(new TimeSpan(date.Hour, date.Minute, 0));
        }
        public void SetTime(DateTime time)
        {
            // Copies to whole seconds, dropping milliseconds and giving an Unspecified Kind.
            Date.Value = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
            Time.Value = new TimeSpan(0, time.Hour, time.Minute, time.Second);
        }
        /// <summary>
        /// Date's own clock part is ignored, and Time supplies hours, minutes and seconds.
        /// </summary>
        public DateTime SelectedDateTime => new DateTime(Date.Value.Year, Date.Value.Month, Date.Value.Day, Time.Value.Hours, Time.Value.Minutes, Time.Value.Seconds);
    }
}
