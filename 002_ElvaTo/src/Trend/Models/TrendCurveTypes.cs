/*
 * Curve drawing kinds: Step is 0, Polyline 1 and Dots 2.
 */
namespace ElvaTo.Trend.Models
{
    public enum TrendCurveTypes
    {
        Step = 0,
        Polyline,
        Dots,
    }
}
