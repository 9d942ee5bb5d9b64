/*
 * Builds an OxyPlot chart model from a JSON-described chart and then keeps it fed with data.
 * GetModel calls CreateModel, which sets layout and legend and lets InitAxes choose and style the
 * axes, stored in the shared Xaxis and Yaxis fields. CreateModel then binds each series source to
 * those axes and adds series of the configured style. FillData subscribes every remote series
 * variable to a HistoricalTrendProvider and requests its history. History arrives through the
 * provider's ValuesReceived event and live values through UpdateVariables, each passed on to every
 * series, until Dispose sets a flag that stops both paths and detaches the provider.
 */
using Newtonsoft.Json;
using Net.Shared.Helpers;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.Helpers;
using ElvaTo.Trend.Dependencies;
using ElvaTo.Exceptions;
using ElvaTo.Core.Const;
using ElvaTo.WebServices.RealTimeData.Models;
using ElvaTo.WebServices.HistoricalData.Models.Trend;
using OxyPlot.Legends;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    public class XYChartComponent : Component, IDisposable
    {

        /// <summary>
        /// Palette indexed by series position. Distinct drops any repeated colour, so the list can
        /// hold fewer than the 22 entries written here, and GetColor wraps on the actual count.
        /// </summary>
        private static readonly List<OxyColor> _colors = Enumerable.ToList(new OxyColor[]{
                                                                Color.FromHex(AppHexColors.Theme40).ToOxyColor(),
                                                                Color.FromHex(AppHexColors.RedTheme[2]).ToOxyColor(),
                                                                Color.FromHex(AppHexColors.BlueTheme[2]).ToOxyColor(),
                                                                Color.FromHex(AppHexColors.GreenTheme[2]).ToOxyColor(),
                                                                Color.FromHex(AppHexColors.OrangeTheme[2]).ToOxyColor(),
                                                                Color.FromHex(AppHexColors.PurpleTheme[2]).ToOxyColor(),
                                                                OxyColors.Tomato,
                                                                OxyColors.Orange,
                                                                OxyColors.YellowGreen,
                                                                OxyColors.SeaGreen,
                                                                OxyColors.SteelBlue,
                                                                OxyColors.RoyalBlue,
                                                                OxyColors.SlateBlue,
                                                                OxyColors.Salmon,
                                                                OxyColors.Moccasin,
                                                                OxyColors.OliveDrab,
                                                                OxyColors.Teal,
                                                                OxyColors.Purple,
                                                                OxyColors.Sienna,
                                                                OxyColors.LimeGreen,
                                                                OxyColors.Turquoise,
                                                                OxyColors.Violet}.Distinct());

        /// <summary>
        /// Created once in the constructor. FillData does nothing if it is null, and Dispose
        /// detaches and disposes it.
        /// </summary>
        private HistoricalTrendProvider _historicalTrendProvider;
        /// <summary>
        /// Both axes are chosen by InitAxes and handed to every series source in CreateModel; they
        /// are reset to null if model creation fails.
        /// </summary>
        private Axis Xaxis;
        private Axis Yaxis;
        /// <summary>
        /// Cached model returned by GetModel; it is rebuilt once a PlotView has taken it.
        /// </summary>
        private PlotModel Model;
        /// <summary>
        /// Set by Dispose. FillData, UpdateVariables and the ValuesReceived handler return early
        /// once it is true.
        /// </summary>
        private bool _disposed;

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("legend")]
        public bool DisplayLegend { get; set; }

        [JsonProperty("xlabels")]
        public bool DisplayXLabels { get; set; }

        [JsonProperty("ylabels")]
        public bool DisplayYLabels { get; set; }

        [JsonProperty("gridlines")]
        public bool DisplayGridLines { get; set; }

        [JsonProperty("style")]
        public XYChartStyles Style { get; set; }

        [JsonProperty("grouping")]
        public VariableGrouping Grouping { get; set; }

        [JsonProperty("groupingFormat")]
        public string GroupingFormat { get; set; }

        [JsonProperty("series")]
        public List<XYLineSeries> Series { get; set; } = new List<XYLineSeries>();

        /// <summary>
        /// True only when values are grouped and at least one remote series aggregates with
        /// something other than First or None. FillData then asks for 1000 instead of 100 as the
        /// aggregation parameter. Example: grouping set plus one remote series with another
        /// aggregation gives true; the same chart with only local series gives false.
        /// </summary>
        [JsonIgnore]
        public bool RequireRawData => Grouping != VariableGrouping.None && Series.Any(x => x.Source.Type == DataSourceType.Remote && x.Source.Aggregating != VariableAggregating.First && x.Source.Aggregating != VariableAggregating.None);
        
        /// <summary>
        /// Flattens the connected variable names of every series into one sequence.
        /// </summary>
        [JsonIgnore]
        public override IEnumerable<string> ConnectedVariables => Series?.SelectMany(x => x.ConnectedVariables).OfTypeOrNull<string>();

        public XYChartComponent()
        {
            // The event is hooked at construction, so history requested by FillData can be
            // received at any point afterwards; Dispose removes the handler.
            _historicalTrendProvider = new HistoricalTrendProvider();
            _historicalTrendProvider.ValuesReceived += HistoricalTrendProvider_ValuesReceived;
        }

        /// <summary>
        /// Wraps the index on the palette size. Example: with 22 distinct colours, index 23 returns
        /// the colour at position 1.
        /// </summary>
        public static OxyColor GetColor(int index) => _colors[index % _colors.Count];

        /// <summary>
        /// Rebuilds when there is no model yet or the cached one already has a PlotView, because an
        /// OxyPlot PlotModel can be shown by only one view at a time. Otherwise it returns the
        /// cached model without fetching again. When no token is given, it uses Server.LifeToken.
        /// </summary>
        public async Task<PlotModel> GetModel(CancellationToken? token = null)
        {
            if (Model == null || Model.PlotView != null)
            {
                Model = CreateModel();
                // FillData only subscribes and requests history; values reach the series later
                // through the ValuesReceived handler rather than through this call.
                await FillData(token ?? Server.LifeToken);
            }
            return Model;

        }


        /// <summary>
        /// Any failure is logged, the axis fields are cleared so no half-built axes remain, and the
        /// exception is rethrown to GetModel's caller.
        /// </summary>
        private PlotModel CreateModel()
        {
            try
            {
                PlotModel model = new PlotModel 
                {
                    Title = Title,
                    PlotAreaBorderThickness = new OxyThickness(0),
                    PlotAreaBorderColor = OxyColors.Transparent,
                    Background = OxyColors.Transparent,
                    IsLegendVisible = DisplayLegend,
                };

                // With a legend shown, it sits outside at top centre, so the title loses its
                // padding.
                model.TitlePadding = DisplayLegend ? 0 : 4;
                model.TitleColor = Color.FromHex(AppHexColors.Black01).ToOxyColor();
                // Padding order is left, top, right, bottom. Top is 10 when a legend or title
                // fills it, otherwise 20. Bottom is 10 only when X labels show on an axis-based
                // style, so a pie chart with X labels still gets 20.
                model.Padding = new OxyThickness(20, (DisplayLegend || !string.IsNullOrEmpty(Title)) ? 10 : 20, 20, (DisplayXLabels && Style != XYChartStyles.Pie && Style != XYChartStyles.Radial) ? 10 : 20);
                model.Legends.Add(new Legend
                {
                    LegendPlacement = LegendPlacement.Outside,
                    LegendPosition = LegendPosition.TopCenter,
                    LegendOrientation = LegendOrientation.Horizontal,
                    LegendBorderThickness = 0,
                    LegendPadding = 4,
                    LegendTextColor = Color.FromHex(AppHexColors.Black01).ToOxyColor()
                });

                var currentModel = model;

                // Axes must exist before the loop below, since every source receives Xaxis and
                // Yaxis; for pie and radial styles InitAxes returns without touching them.
                InitAxes(currentModel, Series, Style, Grouping, DisplayXLabels, DisplayYLabels, DisplayGridLines);

                // Sources are bound to this chart, its grouping and its axes before any series is
                // created, so series creation works from initialised sources.
                foreach (var serie in Series)
                    serie.Source.InitSource(this, Grouping, GroupingFormat, Xaxis, Yaxis);

                switch (Style)
                {
                    case XYChartStyles.Line:
                    case XYChartStyles.Area:
                        // Every series gets the colour of its own index in Series.
                        foreach (var serie in Series)
                            serie.CreateLinearSeries(currentModel, GetColor(Series.IndexOf(serie)), Style == XYChartStyles.Area);
                        break;

                    case XYChartStyles.Bar:
                    case XYChartStyles.StackedBar:
                        // IndexOf returns the first match, so a series object listed twice gets
                        // one colour; StackedBar passes true to stack the bars.
                        foreach (var serie in Series)
                            serie.CreateBarSeries(currentModel, GetColor(Series.IndexOf(serie)), Style == XYChartStyles.StackedBar);
                        break;

                    case XYChartStyles.Pie:
                    case XYChartStyles.Radial:
                        // Radial passes true to the pie builder; pie and radial charts have no
                        // axes.
                        foreach (var serie in Series)
                            serie.CreatePieSeries(currentModel, GetColor(Series.IndexOf(serie)), Style == XYChartStyles.Radial);
                        break;

                    default:
                        // An unsupported style reaches the catch below, where it is logged and
                        // rethrown.
                        throw new NotSupportedException($"Chart style {Style} is not supported");
                }

                return currentModel;
            }
            catch (Exception ex)
            {
                Messager.LogError("[MODEUI]", "Unable to create XY chart model: " + ex.Message);
                Xaxis = null;
                Yaxis = null;
                throw;
            }
        }

        /// <summary>
        /// Chooses axis types from style, grouping and data. Pie and radial get no axes. Bar styles
        /// or any grouping get a category X and a linear Y. Ungrouped line or area charts with
        /// remote data get a date-time X. Otherwise the types are inferred from the first local
        /// item. The chosen axes are stored in Xaxis and Yaxis, styled, and added to the model.
        /// </summary>
        private void InitAxes(PlotModel model, IList<XYLineSeries> series, XYChartStyles style, VariableGrouping grouping, bool displayX, bool displayY, bool displayGridLines)
        {
            if (style == XYChartStyles.Pie || style == XYChartStyles.Radial) return; 
            var mainColor = Color.FromHex(AppHexColors.Shadow03).ToOxyColor();
            var secondColor = Color.FromHex(AppHexColors.Graphite04).MultiplyAlpha(0.3).ToOxyColor();

            // Example: a Line chart with grouping set takes this branch, and so does every Bar
            // chart.
            if ((style != XYChartStyles.Line && style != XYChartStyles.Area) || grouping != VariableGrouping.None)
            {
                // With no grouping but remote data, X labels are forced off whatever the JSON
                // asked for.
                if (grouping == VariableGrouping.None && series.Any(s => s.Source.Type == DataSourceType.Remote))
                    displayX = false;
                Xaxis = new CategoryAxis();
                Yaxis = new LinearAxis();
            }
            else if (series.Any(s => s.Source.Type == DataSourceType.Remote))
            {
                // Timestamp labels are tilted by 30 degrees.
                Xaxis = new DateTimeAxis { Angle = -30 };
                Yaxis = new LinearAxis();
            }
            else
            {
                // Local data: the first item of the first series decides the types. With no series
                // or no items, the method returns before adding any axes.
                var firstData = series.FirstOrDefault()?.Source?.Items.FirstOrDefault();
                if (firstData == null) return;

                if (DateTime.TryParse(firstData.Key, out DateTime dt))
                    Xaxis = new DateTimeAxis();

                // Example: a key of "12.5" gives a linear X axis, and a key of "Mon" gives a
                // category axis.
                if (double.TryParse(firstData.Key, out double val))
                    Xaxis = new LinearAxis();
                else
                    Xaxis = new CategoryAxis();

                if (DateTime.TryParse(firstData.Value, out DateTime dt2))
                    Yaxis = new DateTimeAxis();

                // The same test is applied to the item's value to pick the Y axis type.
                if (double.TryParse(firstData.Value, out double val2))
                    Yaxis = new LinearAxis();
                else
                    Yaxis = new CategoryAxis();
            }

            if (Xaxis == null || Yaxis == null)
                throw new NotSupportedException();

            // With grid lines on, the axis stays visible so its grid is still drawn and only the
            // labels are blanked; without grid lines, the whole axis hides when labels are off.
            if (displayGridLines)
                Xaxis.LabelFormatter = displayX ? null : x => string.Empty;
            else
                Xaxis.IsAxisVisible = displayX;

            Xaxis.Position = AxisPosition.Bottom;
            // OxyPlot series can bind to an axis through this key.
            Xaxis.Key = "Xaxis";
            Xaxis.TickStyle = TickStyle.Crossing;
            Xaxis.TicklineColor = mainColor;
            Xaxis.TextColor = mainColor;
            Xaxis.ExtraGridlineColor = secondColor;
            Xaxis.AxislineColor = secondColor;
            // Zoom and pan are disabled on both axes, which keeps the view fixed.
            Xaxis.IsZoomEnabled = false;
            Xaxis.IsPanEnabled = false;
            model.Axes.Add(Xaxis);

            if (displayGridLines)
                Yaxis.LabelFormatter = displayY ? null : x => string.Empty;
            else
                Yaxis.IsAxisVisible = displayY;

            Yaxis.Position = AxisPosition.Left;
            Yaxis.Key = "Yaxis";
            Yaxis.TicklineColor = mainColor;
            Yaxis.TextColor = mainColor;
            // Only the Y axis sets grid line styles: solid for major lines and dotted for minor
            // ones, or none when grid lines are off.
            Yaxis.MajorGridlineStyle = displayGridLines ? LineStyle.Solid : LineStyle.None;
            Yaxis.MinorGridlineStyle = displayGridLines ? LineStyle.Dot : LineStyle.None;
            Yaxis.ExtraGridlineColor = secondColor;
            Yaxis.AxislineColor = secondColor;
            Yaxis.MajorGridlineColor = secondColor;
            Yaxis.MinorGridlineColor = secondColor;
            Yaxis.IsZoomEnabled = false;
            Yaxis.IsPanEnabled = false;
            model.Axes.Add(Yaxis);

            this.RegisterCategories();

        }
      
        private void RegisterCategories()
        {
        }

        /// <summary>
        /// Subscribes each remote series variable to the provider and requests its history between
        /// the source's actual start and end dates in UTC; local or null sources are skipped. A
        /// BrareTec error for one variable is logged and the loop continues, while other exception
        /// types propagate to GetModel.
        /// </summary>
        private async Task FillData(CancellationToken token)
        {
            if (_disposed) return;
            if (_historicalTrendProvider == null) return;

            foreach (var serie in Series.Select(s => s.Source))
            {
                try
                {
                    if (serie?.Type != DataSourceType.Remote) continue;
                    // Each subscription asks for windowed aggregation with a parameter of 1000
                    // when RequireRawData is true, otherwise 100.
                    await _historicalTrendProvider.AddSubscription(new TrendVariableSubscription(Server, serie.VariableName)
                    {
                        TrendRequestParameters =
                        {
                            AggregateFunction = Core.Const.TrendAggregateFunction.WindowPixelSize,
                            AggregateParam1 = RequireRawData ? 1000 : 100
                        }
                    });
                    // History values are delivered through the ValuesReceived event, not returned
                    // here.
                    _historicalTrendProvider.RequestTrendHistory(serie.ActualStartDate.ToUniversalTime(), serie.ActualEndDate.ToUniversalTime(), token);
                }
                catch(BrareTec ex)
                {
                    Messager.LogError("[MODEUI]", $"XYChart unable to fetch the variable {serie?.VariableName}: {ex.Result}");
                }
            }
        }

        /// <summary>
        /// Passes each batch of historical values to every non-null series. A series that throws is
        /// logged and the rest still update. Batches are ignored after Dispose.
        /// </summary>
        private void HistoricalTrendProvider_ValuesReceived(object sender, List<TrendValue> e)
        {
            if (_disposed) return;

            foreach (var s in Series)
            {
                try
                {
                    if (s != null)
                        s.UpdateHistoricalValues(e);
                }
                catch (Exception ex)
                {
                    Messager.LogError("[MODEUI]", $"XYChart unable to update historical variables {s.SeriesName}: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Same pattern for live polling values: every non-null series gets the batch, and one
        /// series' failure is logged without stopping the others.
        /// </summary>
        public override void UpdateVariables(IEnumerable<PollingVariableValue> vars)
        {
            if (_disposed) return;
            foreach (var s in Series)
            {
                try
                {
                    if (s != null)
                        s.UpdateVariables(vars);
                }
                catch (Exception ex)
                {
                    Messager.LogError("[MODEUI]", $"XYChart unable to update runtime variables {s.SeriesName}: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The disposed flag is set first, so callbacks arriving afterwards return early. The
        /// handler is then removed and the provider disposed.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;

            if (_historicalTrendProvider != null)
            {
                _historicalTrendProvider.ValuesReceived -= HistoricalTrendProvider_ValuesReceived;
                _historicalTrendProvider.Dispose();
            }
        }

    }
}
