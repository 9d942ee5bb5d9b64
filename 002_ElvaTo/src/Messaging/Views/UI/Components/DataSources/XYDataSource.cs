/*
 * Collects time-stamped readings for one chart source into groups keyed by an X label, keeps them
 * inside a time window, and writes one aggregated value per group into an OxyPlot line, bar or pie
 * series. InitSource must run first: it sets the axes, the grouping and the label formatter that
 * GetLabel uses. Register then binds a series and loads the configured Items as fixed points.
 * After that, UpdateHistoricalValues and UpdateVariables add points into RemoteDataGroups. Every
 * addition runs CropDataPoints and then UpdateSeries, which rebuilds the series from the groups.
 */
using Net.Shared.Property;
using Newtonsoft.Json;
using OxyPlot;
using Net.Shared.Helpers;
using ElvaTo.Core.Const;
using ElvaTo.Helpers;
using ElvaTo.Messaging.Views.UI.Components.Models;
using ElvaTo.WebServices.HistoricalData.Models.Trend;
using ElvaTo.WebServices.RealTimeData.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace ElvaTo.Messaging.Views.UI.Components.DataSources
{
    public class XYDataSource : DataSource
    {
        /// <summary>
        /// Configured items become fixed points when Register runs; they are never cropped from the
        /// window.
        /// </summary>
        [JsonProperty("items")]
        public ObservableCollection<BotParameter> Items { get; set; } = new ObservableCollection<BotParameter>();
        [JsonProperty("unit")]
        public string UnitName { get; set; }
        [JsonProperty("variable")]
        public string VariableName { get; set; }
        [JsonProperty("aggregating")]
        public VariableAggregating Aggregating { get; set; }
        [JsonProperty("useInterval")]
        public bool UseInterval { get; set; }
        [JsonProperty("excludeNS")]
        public bool ExcludeNS { get; set; }
        [JsonProperty("start")]
        public DateTime StartDate { get; set; }
        [JsonProperty("end")]
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Length of the rolling window in milliseconds, used only when UseInterval is set; for
        /// example, 3600000 shows the last hour up to now.
        /// </summary>
        [JsonProperty("interval")]
        public long Interval { get; set; }

        /// <summary>
        /// With UseInterval, both bounds read DateTime.Now on each access, so the window moves
        /// between calls.
        /// </summary>
        [JsonIgnore]
        public DateTime ActualStartDate => UseInterval ? ActualEndDate.AddMilliseconds(-Interval) : StartDate;
        [JsonIgnore]
        public DateTime ActualEndDate => UseInterval ? DateTime.Now : EndDate;
        private OxyPlot.Series.PieSlice subscribedSlice = null;
        private Series subscribedSeries = null;
        [JsonIgnore]
        private Dictionary<object, DataGroup> RemoteDataGroups = new Dictionary<object, DataGroup>();
        /// <summary>
        /// Set by InitSource from the grouping; while it is null, GetLabel falls back to the
        /// value's own Label.
        /// </summary>
        private Func<DateTime, string> varToLabelFunc;
        private TrendValue _lastVariable;
        private PollingVariableValue _lastChange;

        private class DataGroup
        {
            public object Label { get; set; }
            public bool Changed { get; set; }
            /// <summary>
            /// Time of the group's earliest point; UpdateLabels orders category labels by it.
            /// </summary>
            public DateTime Timestamp { get; set; }
            public List<TrendValue> Points { get; set; } = new List<TrendValue>();
        }

        /// <summary>
        /// Adds one live reading, or repeats the last one when null is passed, stamped with the
        /// current time and marked removable so cropping can drop it later.
        /// </summary>
        private void AddRemoteDataPoint(TrendValue variable)
        {
            if (variable == null)
                variable = _lastVariable;
            else
                _lastVariable = variable;
            if (variable == null)
                return;
            // Restamping puts a repeated last value at the current time, which extends the plotted
            // value up to now.
            variable.Timestamp = DateTime.Now;
            variable.RemovePoints = true;

            if (variable == null)
                return;

            var start = ActualStartDate;
            var end = ActualEndDate;

            // Cropping runs before the new point is added, so stale points are dropped even when
            // the new point is rejected by the filters below.
            CropDataPoints(start, end);
            
            // With ExcludeNS set, only Good and GoodLocalOverride readings are kept,
            // the same as the history filter.
            if (ExcludeNS && variable.Quality != Quality.Good && variable.Quality != Quality.GoodLocalOverride)
                return;
            if ((!UseInterval) && (variable.Timestamp > end || variable.Timestamp < start))
                return;
            if (UseInterval && variable.Timestamp < start)
                return;

            // A null label, such as a value that does not parse as a number on a numeric X axis,
            // drops the reading.
            var label = GetLabel(variable);
            if (label == null)
                return;
            if (RemoteDataGroups.TryGetValue(label, out var points))
            {
                points.Points.Add(variable);
                points.Points.Sort(Singleton<TrendValue.TimeComparer>.Instance);
                points.Changed = true;
                // The group's timestamp follows its earliest point after sorting, which keeps the
                // category label order stable.
                points.Timestamp = points.Points[0].Timestamp;
            }
            else
                RemoteDataGroups[label] = new DataGroup()
                {
                    Label = label,
                    Changed = true,
                    Points = new List<TrendValue> { variable },
                    Timestamp = variable.Timestamp
                };
        }

        /// <summary>
        /// Takes the first change whose first property equals VariableName (ordinal and
        /// case-sensitive). If none matches, the last matched change is re-added so the series
        /// keeps advancing with time.
        /// </summary>
        public override void UpdateVariables(IEnumerable<PollingVariableValue> changes)
        {
            // Nothing is drawn until InitSource has supplied both axes, or until a pie slice has
            // been registered.
            if (subscribedSlice == null && (_xAxis == null || _yAxis == null))
                return;

            var change = changes.FirstOrDefault(x => string.Equals(x.Properties.ElementAtOrDefault(0), VariableName));
            if (change != null)
                _lastChange = change;
            else
                change = _lastChange;
            AddRemoteDataPoint(TrendValue.Create(change));

            UpdateSeries();
        }

        /// <summary>
        /// Merges a batch of values into the groups. With dynamicPoints false they are fixed
        /// points: they are grouped without any name, quality or time filter and cropping never
        /// removes them. With dynamicPoints true they pass the same filters as live readings.
        /// </summary>
        public void UpdateHistoricalValues(List<TrendValue> values, bool dynamicPoints)
        {
            if (values == null || values.Count == 0)
                return;
            var (start, end) = (ActualStartDate, ActualEndDate);

            foreach (var val in values)
            {
                // Timestamps are converted to local time so they compare correctly with the local
                // window bounds.
                val.Timestamp = val.Timestamp.ToLocalTime();
                val.RemovePoints = dynamicPoints;
            }

            // The variable name match here ignores case, unlike the ordinal match in
            // UpdateVariables.
            foreach (var group in !dynamicPoints ? values.GroupBy(GetLabel) : values
                .Where(val => string.Equals(val.VariableName, VariableName, StringComparison.CurrentCultureIgnoreCase))
                .Where(val => !ExcludeNS || val.Quality == Quality.Good || val.Quality == Quality.GoodLocalOverride)
                .Where(val => val.Timestamp >= start)
                .Where(val => UseInterval || val.Timestamp <= end)
                .GroupBy(GetLabel, p => p))
            {
                // Values whose label cannot be computed are skipped rather than stored under a
                // null key.
                if (group.Key == null)
                    continue;
                if (RemoteDataGroups.TryGetValue(group.Key, out var points))
                {
                    points.Points.AddRange(group);
                    points.Points.Sort(Singleton<TrendValue.TimeComparer>.Instance);
                    points.Timestamp = points.Points[0].Timestamp;
                    points.Changed = true;
                }
                else
                    RemoteDataGroups[group.Key] = new DataGroup()
                    {
                        Label = group.Key,
                        Changed = true,
                        Points = group.OrderBy(x => x, Singleton<TrendValue.TimeComparer>.Instance).ToList(),
                        Timestamp = group.Min(x => x.Timestamp)
                    };
            }

            // Cropping after the merge also applies the window to the groups that already held
            // points.
            CropDataPoints(start, end);
            UpdateSeries();
        }

        /// <summary>
        /// Drops removable points outside start to end and then drops empty groups. Fixed points
        /// are kept whatever their time.
        /// </summary>
        private void CropDataPoints(DateTime start, DateTime end)
        {
            // The newest removable point at or before start is moved to start, so the value
            // current when the window opens is kept. For example, with a window from 10:00 and
            // points at 09:40 and 09:55, the 09:55 point becomes 10:00 and only the 09:40 point is
            // removed. The point keeps the group it was filed under.
            var lastVal = RemoteDataGroups.Values
                .SelectMany(x => x.Points)
                .Where(x => x.RemovePoints)
                .OrderBy(x => x.Timestamp)
                .LastOrDefault(p => p.Timestamp <= start);
            if (lastVal != null)
                lastVal.Timestamp = start;
            foreach (var val in RemoteDataGroups.Values)
            {
                val.Points.RemoveAll(x => x.RemovePoints && (x.Timestamp < start || x.Timestamp > end));
                val.Changed = true;
            }

            RemoteDataGroups.RemoveAll(gr => gr.Points.Count == 0);
        }

        private OxyPlot.Axes.Axis _xAxis, _yAxis;
        private bool _xAxisVisible;
        /// <summary>
        /// A weak reference lets the chart component be collected while this source still exists;
        /// UpdateLabels falls back to this source's own groups when the target is gone.
        /// </summary>
        private System.WeakReference<XYChartComponent> _parentRef;
        private VariableGrouping _grouping;
        public void InitSource(XYChartComponent parent, VariableGrouping grouping, string groupingFormat, OxyPlot.Axes.Axis xAxis, OxyPlot.Axes.Axis yAxis)
        {
            _parentRef = new System.WeakReference<XYChartComponent>(parent);
            _grouping = grouping;
            _xAxis = xAxis;
            _yAxis = yAxis;
            // The original visibility is remembered so that hiding the axis for too many labels
            // only applies to an axis that started visible.
            _xAxisVisible = xAxis?.IsAxisVisible ?? false;

            // Labels are formatted with the current culture, so month and weekday names follow it;
            // ByDay yields the day of the month.
            switch (grouping)
            {
                case VariableGrouping.ByYear:
                    varToLabelFunc = v => v.ToString("yyyy");
                    break;
                case VariableGrouping.ByMonth:
                    varToLabelFunc = v => v.ToString("MMMM");
                    break;
                case VariableGrouping.ByDay:
                    varToLabelFunc = v => v.ToString("dd");
                    break;
                case VariableGrouping.ByDayOfWeek:
                    varToLabelFunc = v => v.ToString("dddd");
                    break;
                case VariableGrouping.ByHour:
                    varToLabelFunc = v => v.ToString("HH");
                    break;
                case VariableGrouping.ByMinute:
                    varToLabelFunc = v => v.ToString("mm");
                    break;
                case VariableGrouping.Custom:
                    varToLabelFunc = v => v.ToString(groupingFormat ?? "G");
                    break;
                default:
                    varToLabelFunc = v => v.ToString("G");
                    break;
            }
        }

        /// <summary>
        /// Computes the grouping key. For no X axis or a category axis, it is a formatted local
        /// time when the point is removable or a grouping is set; otherwise it is the value's
        /// Label. A date axis uses the local time. Any other axis gives a parsed double.
        /// </summary>
        private object GetLabel(TrendValue x)
        {
            if (_xAxis == null || _xAxis is CategoryAxis)
                return (x.RemovePoints || _grouping != VariableGrouping.None) && varToLabelFunc != null ? varToLabelFunc.Invoke(x.Timestamp.ToLocalTime()) : x.Label;
            if (_xAxis is DateTimeAxis)
                return x.Timestamp.ToLocalTime();

            // On a numeric X axis, a removable point is keyed by its own value and a fixed point
            // by its Label.
            return x.RemovePoints ? TryAsDouble(x) : TryAsDouble(x.Label);
        }

        private double? TryAsDouble(TrendValue value)
        {
            // A boxed double is used directly; anything else goes through ToString and is parsed
            // invariantly, so a boxed int 5 becomes 5.0.
            return value.Value as double? ?? TryAsDouble(value.Value?.ToString());
        }

        private double? TryAsDouble(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dbl) ? dbl : (double?)null;
        }

        /// <summary>
        /// Reduces a group's values to one Y value that matches the Y axis type: the last parsable
        /// DateTime, the last non-null string, or a number.
        /// </summary>
        private object GetAggregatedValue(IEnumerable<TrendValue> values)
        {
            if (_yAxis is DateTimeAxis _)
                return DateTime.TryParse(values.LastOrDefault()?.Value?.ToString(), out var dt) ? dt : (DateTime?) null;
            if (_yAxis is CategoryAxis _)
                return values.Select(x => x.Value?.ToString()).OfType<string>().LastOrDefault();

            // Values that do not parse become null; if none parse, the group has no Y value.
            var dataPoints = values.Select(TryAsDouble).OfTypeOrNull<double>().ToList();

            if (dataPoints.Count == 0)
                return null;

            // With a Y axis and no grouping, each group stands for one point in time, so its last
            // number is used and Aggregating is ignored.
            if (_yAxis != null && _grouping == VariableGrouping.None)
                return dataPoints.Last();

            // For example, values 3, "x" and 5 give the numbers [3, 5], so Average returns 4, Sum
            // returns 8 and Count returns 2.
            switch (Aggregating)
            {
                case VariableAggregating.Count:
                    return dataPoints.Count;
                case VariableAggregating.Last:
                    return dataPoints.Last();
                case VariableAggregating.First:
                    return dataPoints.First();
                case VariableAggregating.Average:
                    return dataPoints.Average();
                case VariableAggregating.Sum:
                    return dataPoints.Sum();
                case VariableAggregating.Max:
                    return dataPoints.Max();
                case VariableAggregating.Min:
                    return dataPoints.Min();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Binds the series and loads Items as fixed points, which also draws the series for the
        /// first time.
        /// </summary>
        public void Register(Series series)
        {
            subscribedSeries = series;
            UpdateHistoricalValues(Items.Select(TrendValue.Create).ToList(), false);
        }

        /// <summary>
        /// An ungrouped remote source gets its own slice. Otherwise it joins the source list in the
        /// series Tag, so UpdatePieSeries can combine labels across sources.
        /// </summary>
        public void Register(PieSeries series, PieSlice slice)
        {
            if (_grouping == VariableGrouping.None && Type == DataSourceType.Remote && slice != null)
            {
                subscribedSlice = slice;
                series.Slices.Add(slice);
            }
            else if (series.Tag is List<XYDataSource> tag)
            {
                tag.Add(this);
            }

            // The pie is also stored as the subscribed series, so later updates go through
            // UpdatePieSeries.
            Register((Series)series);
        }

        /// <summary>
        /// Chooses the update by series type. Line-type series also get their axis bounds
        /// recomputed, and category labels are rebuilt before the bar and line points. Pie series
        /// skip labels.
        /// </summary>
        private void UpdateSeries()
        {
            if (subscribedSeries is DataPointSeries line)
            {
                UpdateLabels();
                UpdateLineSeries(line);
                UpdateBounds(line.PlotModel);
            }
            else if (subscribedSeries is BarSeries bar)
            {
                UpdateLabels();
                UpdateBarSeries(bar);
            } 
            else if (subscribedSeries is PieSeries pie)
            {
                UpdatePieSeries(pie, subscribedSlice);
            }

            // Passing true tells OxyPlot to refresh the series data before redrawing.
            subscribedSeries?.PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Fits both axes to the finite points of every DataPointSeries in the model, not only this
        /// source's series, so shared axes cover all lines.
        /// </summary>
        public void UpdateBounds(PlotModel model)
        {
            if (_xAxis == null || _yAxis == null)
                return;

            var minX = double.NaN;
            var minY = double.NaN;
            var maxX = double.NaN;
            var maxY = double.NaN;
            var hasPoints = false;

            foreach (var series in model.Series.OfTypeOrNull<DataPointSeries>())
            {
                var points = series.Points;
                if (points.Count == 0)
                    continue;

                foreach (var point in points)
                {
                    if (double.IsNaN(point.X) || double.IsNaN(point.Y))
                        continue;

                    hasPoints = true;

                    if (double.IsNaN(minX) || point.X < minX)
                        minX = point.X;
                    if (double.IsNaN(maxX) || point.X > maxX)
                        maxX = point.X;

                    if (double.IsNaN(minY) || point.Y < minY)
                        minY = point.Y;
                    if (double.IsNaN(maxY) || point.Y > maxY)
                        maxY = point.Y;
                }
            }

            if (!hasPoints)
                return;

            // Set X axis bounds
            if (!(_xAxis is CategoryAxis))
            {
                // A single distinct X value is widened by 0.1% of its size, at least 0.0001, on
                // each side so the axis has a span. For example, 1000 becomes 999 to 1001.
                _xAxis.AbsoluteMinimum = minX == maxX ? minX - Math.Max(Math.Abs(minX) * 0.001, 0.0001) : minX;
                _xAxis.AbsoluteMaximum = minX == maxX ? maxX + Math.Max(Math.Abs(maxX) * 0.001, 0.0001) : maxX;
            }

            // Set Y axis bounds
            if (!(_yAxis is CategoryAxis))
            {
                // The Y range is padded by one minor step on each side, at least 0.0001, and the
                // visible range is set to the same values.
                _yAxis.AbsoluteMinimum = minY - Math.Max(_yAxis.ActualMinorStep, 0.0001);
                _yAxis.AbsoluteMaximum = maxY + Math.Max(_yAxis.ActualMinorStep, 0.0001);
                _yAxis.Minimum = _yAxis.AbsoluteMinimum;
                _yAxis.Maximum = _yAxis.AbsoluteMaximum;

                var range = maxY - minY;

                // A flat series keeps its previous step settings, because a zero range would give
                // no useful step.
                if (range > 0)
                {
                    var optimalStep = CalculateOptimalStep(range);
                    _yAxis.MajorStep = optimalStep;
                    _yAxis.MinorStep = optimalStep / 2;
                }
            }
        }

        /// <summary>
        /// Picks the first of 1, 2, 2.5 or 5 times a power of ten that is at least a quarter of the
        /// range, giving about four major ticks. For example, a range of 17 gives an ideal of 4.25
        /// and a step of 5. A range of 300 finds nothing at multipliers 1 and 10, then gives 100.
        /// The result is never below 1.
        /// </summary>
        private double CalculateOptimalStep(double range)
        {
            var niceSteps = new[] { 1, 2, 2.5, 5 };
            var idealStep = range / 4;
            double step = 0;
            var multiplier = 1;

            do
            {
                // When no step at this power reaches the ideal, FirstOrDefault gives 0, which
                // sends the loop to the next power of ten.
                step = niceSteps.Select(s => s * multiplier).FirstOrDefault(s => s >= idealStep);
                multiplier *= 10;
            } while (step <= 0);

            return step;
        }

        /// <summary>
        /// Rebuilds the category X labels from the groups of every series in the parent chart, when
        /// it is still alive, so all series share one label list.
        /// </summary>
        private void UpdateLabels()
        {
            if (_xAxis is CategoryAxis xAxis)
            {
                var values = _parentRef.TryGetTarget(out var parent)
                    ? parent.Series.SelectMany(x => x.Source.RemoteDataGroups.Values)
                    : RemoteDataGroups.Values;

                xAxis.Labels.Clear();
                // Labels are ordered by their groups' earliest timestamps, and duplicates across
                // series are removed.
                xAxis.Labels.AddRange(values.OrderBy(x => x.Timestamp)
                    .Select(x => x.Label.ToString()).Distinct());
                
                // At 50 or more labels the axis is hidden; above 6 the labels are angled.
                if (_xAxisVisible)
                    xAxis.IsAxisVisible = xAxis.Labels.Count < 50;
                if (xAxis.Labels.Count > 6)
                    xAxis.Angle = -30;
            }
        }

        /// <summary>
        /// Builds one point per group: X comes from the label and Y from the aggregated values,
        /// sorted by X.
        /// </summary>
        private void UpdateLineSeries(DataPointSeries series)
        {
            series.Points.Clear();
            series.Points.AddRange(RemoteDataGroups.Values.Select(g =>
                    new DataPoint(
                        CollectionHelper.AsDouble(_xAxis, g.Label),
                        CollectionHelper.AsDouble(_yAxis, GetAggregatedValue(g.Points))
                    ))
                .OrderBy(x => x.X));

            // Without grouping, for each triple from Pack over a copied list, a middle point whose
            // Y equals both neighbours is removed, so flat runs are drawn by their ends only. The
            // copy keeps the removals from changing the list being enumerated.
            if (_grouping == VariableGrouping.None) 
                foreach (var (point1, point2, point3) in CollectionHelper.Pack(series.Points.ToList()))
                {
                    if (point1.Y == point2.Y && point2.Y == point3.Y)
                        series.Points.Remove(point2);
                }
        }

        /// <summary>
        /// Builds one bar per group, with the category index taken from the label converted to a
        /// number and truncated to an int.
        /// </summary>
        private void UpdateBarSeries(BarSeries series)
        {
            series.Items.Clear();
            series.Items.AddRange(RemoteDataGroups.Values.Select(g => new BarItem
            {
                CategoryIndex = (int)CollectionHelper.AsDouble(_xAxis, g.Label),
                Value = CollectionHelper.AsDouble(_yAxis, GetAggregatedValue(g.Points)),
                Color = series.TextColor,
            }));
        }

        /// <summary>
        /// A registered slice gets one value aggregated over all of this source's points.
        /// Otherwise, groups from every source listed in the Tag are merged by label text, and each
        /// label sets its own slice.
        /// </summary>
        private void UpdatePieSeries(PieSeries series, PieSlice slice)
        {
            if (slice != null)
                CollectionHelper.SetSliceValue(series, slice.Label, GetAggregatedValue(RemoteDataGroups.Values.SelectMany(x => x.Points)));
            else
            {
                var parents = series.Tag as List<XYDataSource> ?? new List<XYDataSource>{this};
                
                parents
                    .SelectMany(x => x.RemoteDataGroups.Values)
                    .GroupBy(x => x.Label?.ToString())
                    .ForEach(g => CollectionHelper.SetSliceValue(series, g.Key, 
                            GetAggregatedValue(g.SelectMany(x => x.Points))));
            }
            
            (series.Slices as List<PieSlice>)?.Sort(Singleton<PieSliceComparer>.Instance);
        }
    }
}
