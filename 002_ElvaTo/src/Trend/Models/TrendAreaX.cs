/*
 * Describes a trend's visible time range. In running mode the range is the last PeriodMinutes up
 * to now; otherwise it is the fixed MinimumValueX–MaximumValueX window, which starts at three
 * minutes either side of construction time.
 */
using System;

namespace ElvaTo.Trend.Models
{
    public class TrendAreaX
    {
        public static readonly TrendAreaX Default = new TrendAreaX { IsDefault = true };

        public bool IsDefault { get; private set; } = false;

        public DateTime MaximumValueX { get; set; } = DateTime.Now.AddMinutes(3);
        public DateTime MinimumValueX { get; set; } = DateTime.Now.AddMinutes(-3);

        public double PeriodMinutes { get; set; } = 15;

        public DateTime LeftBound => RunningModeX ? DateTime.Now.AddMinutes(-PeriodMinutes) : MinimumValueX;
        public DateTime RightBound => RunningModeX ? DateTime.Now : MaximumValueX;
        public bool RunningModeX { get; set; } = true;

        public bool IsWithin(DateTime value)
        {
            // Running mode has no upper limit, and fixed mode excludes both ends. With
            // PeriodMinutes 15, a point 10 minutes old is inside.
            return (RunningModeX && value > DateTime.Now.AddMinutes(-PeriodMinutes)) || (!RunningModeX && value > MinimumValueX && value < MaximumValueX);
        }
    }
}
