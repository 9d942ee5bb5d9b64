/*
 * Turns one configured chart series into an OxyPlot series and adds it to a plot model. Each
 * Create method resolves the color (the hex in Color, else the caller's default) and the title
 * (SeriesName, else the source's variable name). It then builds a line or area, bar, or pie series
 * and hands it to the XYDataSource that feeds it. Pie calls on one model all add slices to the
 * first pie series found there.
 */
namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    using System.Linq;
    using Newtonsoft.Json;
    using OxyPlot.Xamarin.Forms;
    using ElvaTo.Core.Const;
    using ElvaTo.Helpers;

    public class XYLineSeries : XYSeries
    {
        [System.Xml.Serialization.XmlAttribute("thickness")]
        [JsonProperty("thickness")]
        public string Thickness { get; set; } = "1";

        [System.Xml.Serialization.XmlAttribute("color")]
        [JsonProperty("color")]
        public string Color { get; set; }

        /// <summary>
        /// Dash codes: 1 is dash, 2 is dot, 3 is dash-dot and 4 is dash-dot-dot; any other value is
        /// solid. The style is ignored when Type is 2.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("style")]
        [JsonProperty("style")]
        public int Style { get; set; }

        /// <summary>
        /// Cast directly to OxyPlot's MarkerType, so the number must follow that enum's values.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("mark")]
        [JsonProperty("mark")]
        public int Mark { get; set; }

        /// <summary>
        /// A value of 2 drops the connecting line, leaving only the markers.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("type")]
        [JsonProperty("type")]
        public int Type { get; set; }

        // ------------------------------------------------------------------------------------------------

        public void CreateLinearSeries(OxyPlot.PlotModel model, OxyPlot.OxyColor defaultColor, bool isArea)
        {
            var color = string.IsNullOrWhiteSpace(this.Color) ? defaultColor : Xamarin.Forms.Color.FromHex(this.Color).ToOxyColor();
            var title = string.IsNullOrWhiteSpace(this.SeriesName) ? this.Source?.VariableName : this.SeriesName;

            var thickness = 1.0;
            // Thicknesses below 1 are raised to 1: "0.5" gives 1, while "2.5" stays 2.5.
            if (double.TryParse(this.Thickness, out var parsedThickness))
            {
                thickness = System.Math.Max(1.0, parsedThickness);
            }

            var markerType = (OxyPlot.MarkerType)this.Mark;

            OxyPlot.LineStyle lineStyle;
            if (this.Type == 2)
            {
                lineStyle = OxyPlot.LineStyle.None;
            }
            else
            {
                lineStyle = this.Style == 1 ? OxyPlot.LineStyle.Dash
                    : this.Style == 2 ? OxyPlot.LineStyle.Dot
                    : this.Style == 3 ? OxyPlot.LineStyle.DashDot
                    : this.Style == 4 ? OxyPlot.LineStyle.DashDotDot
                    : OxyPlot.LineStyle.Solid;
            }

            // AreaSeries derives from LineSeries, so both kinds take the same settings below.
            OxyPlot.Series.LineSeries line = isArea ? new OxyPlot.Series.AreaSeries() : new OxyPlot.Series.LineSeries();
            line.MarkerType = markerType;
            line.MarkerFill = color;
            line.MarkerSize = 2.0;
            line.MarkerStroke = color;
            line.StrokeThickness = thickness;
            line.Color = color;
            line.TextColor = color;
            line.Title = title;
            line.LineStyle = lineStyle;
            line.YAxisKey = "Yaxis";
            line.XAxisKey = "Xaxis";

            model.Series.Add(line);
            // Hands the series to its data source, which supplies its points. Source must be set
            // before this method is called.
            this.Source.Register(line);
        }

        public void CreateBarSeries(OxyPlot.PlotModel model, OxyPlot.OxyColor defaultColor, bool isStacked)
        {
            var color = string.IsNullOrWhiteSpace(this.Color) ? defaultColor : Xamarin.Forms.Color.FromHex(this.Color).ToOxyColor();
            var title = string.IsNullOrWhiteSpace(this.SeriesName) ? this.Source?.VariableName : this.SeriesName;

            // With zero stroke only the fill shows. Labels sit outside the bars in the series
            // color, and IsStacked lets bar series on one model stack.
            var bar = new OxyPlot.Series.BarSeries {
                StrokeThickness = 0.0,
                IsStacked = isStacked,
                FillColor = color,
                LabelPlacement = OxyPlot.Series.LabelPlacement.Outside,
                TextColor = color,
                Title = title,
                XAxisKey = "Yaxis",
                YAxisKey = "Xaxis"
            };

            model.Series.Add(bar);
            this.Source.Register(bar);
        }

        public void CreatePieSeries(OxyPlot.PlotModel model, OxyPlot.OxyColor defaultColor, bool isRadial)
        {
            var color = string.IsNullOrWhiteSpace(this.Color) ? defaultColor : Xamarin.Forms.Color.FromHex(this.Color).ToOxyColor();
            var title = string.IsNullOrWhiteSpace(this.SeriesName) ? this.Source?.VariableName : this.SeriesName;

            // Reuses the model's first pie series, so each call adds a slice to it. isRadial and
            // the fixed label colors take effect only on the call that creates the pie.
            var pie = model.Series.OfType<OxyPlot.Series.PieSeries>().FirstOrDefault();
            if (pie == null)
            {
                // An inner diameter of 0.4 turns the pie into a ring. The Tag starts as an empty
                // list of XYDataSource.
                pie = new OxyPlot.Series.PieSeries {
                    InnerDiameter = isRadial ? 0.4 : 0.0,
                    StartAngle = 0,
                    AngleSpan = 360,
                    InsideLabelColor = Xamarin.Forms.Color.FromHex(AppHexColors.White10).ToOxyColor(),
                    TextColor = Xamarin.Forms.Color.FromHex(AppHexColors.Black01).ToOxyColor(),
                    Tag = new System.Collections.Generic.List<DataSources.XYDataSource>()
                };

                model.Series.Add(pie);
            }

            // The slice starts at value 0 in the series color. The source is given both the pie
            // and the slice.
            this.Source.Register(pie, new OxyPlot.Series.PieSlice(title, 0) { Fill = color });
        }
    }
}
