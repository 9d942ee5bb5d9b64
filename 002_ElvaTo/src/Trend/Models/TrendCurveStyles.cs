/*
 * Curve line styles, from Solid as 0 to DashDotDot as 4.
 */
namespace ElvaTo.Trend.Models
{
    public enum TrendCurveStyles
    {
        Solid = 0,
        Dash,
        Dot,
        DashDot,
        DashDotDot
    }
}
