/*
 * Adds a curve to the trend plot for the first sample of a variable. It looks up the variable's
 * settings by name, builds four OxyPlot line series that share one colour and the X and Y axis
 * keys, adds them to the plot's Series under SyncRoot, and records the curve in TrendCollection.
 */
using System;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using ElvaTo.Trend.Models;
using ElvaTo.WebServices.HistoricalData.Models.Trend;
using Xamarin.Forms;

namespace ElvaTo.Trend
{
    public partial class TrendPlotModel
    {
        /// <summary>
        /// Picked by the variable's style number modulo five, so any style value maps to one of
        /// these; for example, 7 gives 2, which is Dot.
        /// </summary>
        private static readonly LineStyle[] LineStyles = { LineStyle.Solid, LineStyle.Dash, LineStyle.Dot, LineStyle.DashDot, LineStyle.DashDotDot };

        /// <summary>
        /// Builds the four series of a new curve, styled from its trend variable (color, thickness,
        /// style, mark, type) or from the palette, and adds them to the plot.
        /// </summary>
        private CurveViewModel CreateNewSeries(TrendValue sample)
        {
            // Matched case-insensitively in the current culture; with no match, variable is null
            // and every setting below falls back to its default.
            var variable = _variables.FirstOrDefault(x => string.Equals(x.VariableName, sample.VariableName, StringComparison.CurrentCultureIgnoreCase));
            // Without a colour, the palette is used in turn by the number of curves already
            // present; for example, with 3 curves and 8 palette colours, the new curve takes
            // colour 3.
            var color = string.IsNullOrWhiteSpace(variable?.Color) ? _colors[TrendCollection.Count % _colors.Count] : Color.FromHex(variable.Color).ToOxyColor();
            var type = variable?.Type ?? TrendCurveTypes.Step;
            // A Dots curve draws no line, only its markers.
            var style = type == TrendCurveTypes.Dots ? LineStyle.None : LineStyles[(int)(variable?.Style ?? TrendCurveStyles.Solid) % LineStyles.Length];
            // Thickness is at least 1, even when the variable gives 0 or less.
            LineSeries Line(LineStyle lineStyle, MarkerType marker, double size) => new LineSeries
            {
                Color = color,
                StrokeThickness = Math.Max(1, variable?.Thickness ?? 1),
                LineStyle = lineStyle,
                MarkerType = marker,
                MarkerSize = size,
                MarkerFill = color,
                MarkerStroke = color,
                XAxisKey = "Xaxis",
                YAxisKey = "Yaxis"
            };
            // The cast keeps the number, so each TrendCurveMarks value shows as the MarkerType
            // with the same number.
            var mark = (MarkerType)(variable?.Mark ?? TrendCurveMarks.None);
            // The first and third series use the curve's style and mark at size 2, the second is a
            // dotted line without markers, and the fourth draws only circles of size 4.
            var curve = new CurveViewModel(variable?.VariableName ?? sample.VariableName, variable?.Description,
                Line(style, mark, 2), Line(LineStyle.Dot, MarkerType.None, 0), Line(style, mark, 2), Line(LineStyle.None, MarkerType.Circle, 4), color, type);
            curve.SetWindow(CurrentAreaX.Value);

            // The four series are added under SyncRoot, so other code holding that lock sees
            // either none or all of them.
            lock (SyncRoot)
            {
                Series.Add(curve.LineSeries);
                Series.Add(curve.NSLineSeries);
                Series.Add(curve.RealTimeLineSeries);
                Series.Add(curve.MinMaxSeries);
            }
            TrendCollection.Add(curve);
            return curve;
        }
    }
}
