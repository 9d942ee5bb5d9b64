/*
 * Holds a trend's Y-axis scaling mode and its limits, which default to −1 to 1. Auto and Free are
 * shared presets that differ only in mode.
 */
namespace ElvaTo.Trend.Models
{
    public class TrendAreaY
    {
        public static readonly TrendAreaY Auto = new TrendAreaY { ModeY = Modes.Auto };
        public static readonly TrendAreaY Free = new TrendAreaY { ModeY = Modes.Free };

        public enum Modes
        {
            Auto,
            Fixed,
            Free
        }

        public Modes ModeY { get; set; }

        public double MaximumValueY { get; set; } = 1;
        public double MinimumValueY { get; set; } = -1;
    }
}
