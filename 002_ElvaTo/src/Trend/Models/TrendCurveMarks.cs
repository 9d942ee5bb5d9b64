/*
 * Curve mark shapes, from None as 0 to Star as 7.
 */
namespace ElvaTo.Trend.Models
{
    public enum TrendCurveMarks
    {
        None = 0,
        Circle,
        Square,
        Diamond,
        Triangle,
        Cross,
        Plus,
        Star
    }
}
