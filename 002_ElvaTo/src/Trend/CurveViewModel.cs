/*
 * Keeps the plotting state of one trend curve: four OxyPlot series (historical line, NS line,
 * real-time line and min/max markers), display names split from a dotted variable name, visibility
 * with a matching selection colour, and running X/Y extents. Historical batches come in through
 * ReplaceValues and live values through ReplaceRealTimeValues and FillRealTimeValue. Each of these
 * first trims points to the window given to SetWindow, then turns values into DataPoints in
 * timestamp order and adds step corners for step curves. It then joins the last historical point
 * to the real-time line and updates ActualValue. ActualValue and actualValueLocalTime together let
 * later calls project the latest value forward by elapsed UTC time.
 */
using Net.Shared.Helpers;
using Net.Shared.Property;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using ElvaTo.Core;
using ElvaTo.Helpers;
using ElvaTo.Resources;
using ElvaTo.Trend.Models;
using ElvaTo.WebServices.HistoricalData.Models.Trend;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using TrendValueQuality = ElvaTo.Core.Const.Quality;
using Misc = Net.Shared.Helpers.Misc;

namespace ElvaTo.Trend
{
    public class CurveViewModel : NotifyProperty
    {
        public LineSeries NSLineSeries { get; private set; }

        public LineSeries LineSeries { get; private set; }

        public LineSeries RealTimeLineSeries { get; private set; }

        public DataPointSeries MinMaxSeries { get; private set; }

        public ImageSource SelectionImagePath => ImageHelper.FromEmbeddedResource(Visible.Value ? "ElvaTo.Resources.Selected.png" : "ElvaTo.Resources.Unselected.png");

        public ValueProperty<bool> Visible { get; set; }

        public ValueProperty<string> Name { get; set; }

        public Cached<string> VariableDescription { get; set; }

        public Cached<string> VariableName { get; set; }

        public Cached<string> BranchName { get; set; }

        public Cached<Color> SelectionColor { get; set; }

        public TrendCurveTypes CurveType { get; private set; }

        public OxyColor Color { get; private set; }

        public DateTime MinimumX { get; private set; }

        public DateTime MaximumX { get; private set; }

        public double MinimumY { get; private set; }

        public double MaximumY { get; private set; }

        /// <summary>
        /// Counts only historical and real-time points; NS and min/max points are not included, so
        /// extents restart when both of those lines are empty.
        /// </summary>
        public int PointsCount => LineSeries.Points.Count + RealTimeLineSeries.Points.Count;

        public ValueProperty<TrendValue> ActualValue { get; private set; }

        public CurveViewModel(string variableName, string variableDescription, LineSeries series, LineSeries nsSeries, LineSeries realTimeSeries, DataPointSeries minMaxSeries,
            OxyColor color, TrendCurveTypes type)
        {
            this.CurveType = type;
            this.Color = color;
            this.ActualValue = new ValueProperty<TrendValue>();
            this.Visible = new ValueProperty<bool>(true);
            // Recomputed whenever Visible changes: the curve's OxyColor channels as a Xamarin
            // colour when shown, transparent when hidden.
            this.SelectionColor = new Cached<Color>(() => Visible.Value ? Xamarin.Forms.Color.FromRgba(Color.R, Color.G, Color.B, Color.A) : Xamarin.Forms.Color.Transparent).DependsOn(Visible);
            this.Name = new ValueProperty<string>(variableName);
            // Text after the last dot, e.g. "Plant.Boiler.Temp" gives "Temp"; a name with no dot
            // is returned whole.
            this.VariableName = new Cached<string>(() => {

                var pointPosition = Name.Value.LastIndexOf('.');

                if (pointPosition == -1)
                    return Name.Value;

                return Name.Value.Substring(pointPosition + 1);
            }).DependsOn(Name);
            // The description captured by the constructor never changes, so only the fallback to
            // VariableName (used when it is null or empty) follows Name.
            this.VariableDescription = new Cached<string>(() => String.IsNullOrEmpty(variableDescription) ? VariableName.Value : variableDescription).DependsOn(VariableName);
            // Text before the last dot, e.g. "Plant.Boiler.Temp" gives "Plant.Boiler"; empty when
            // the name has no dot.
            this.BranchName = new Cached<string>(() => {

                var pointPosition = Name.Value.LastIndexOf('.');

                if (pointPosition == -1)
                    return string.Empty;

                return Name.Value.Substring(0, pointPosition);
            }).DependsOn(Name);
            this.LineSeries = series;

            this.NSLineSeries = nsSeries;

            this.RealTimeLineSeries = realTimeSeries;

            this.MinMaxSeries = minMaxSeries;

            // SelectionImagePath is computed and has no notification of its own, so it is raised
            // here; all four series are shown or hidden together.
            Visible.PropertyChanged += (sender, args) => {

                OnPropertyChanged("SelectionImagePath");
                this.LineSeries.IsVisible = Visible.Value;
                this.RealTimeLineSeries.IsVisible = Visible.Value;
                this.NSLineSeries.IsVisible = Visible.Value;
                this.MinMaxSeries.IsVisible = Visible.Value;

            };
        }

        /// <summary>
        /// Scans historical and real-time points with X inside [start, end] inclusive; NaN marks
        /// "nothing seen yet", so an empty range returns (NaN, NaN). A NaN Y fails both comparisons
        /// and is passed over unless it is the first point.
        /// </summary>
        public Tuple<double, double> GetMinMaxWithinRange(double start, double end)
        {
            var minValue = Double.NaN;
            var maxValue = Double.NaN;

            var items = LineSeries.Points.Where(x => x.X >= start && x.X <= end).Concat(RealTimeLineSeries.Points.Where(x => x.X >= start && x.X <= end)).ToList();
            foreach (var point in items)
            {
                if (double.IsNaN(minValue))
                {
                    minValue = point.Y;
                    maxValue = point.Y;
                }
                else
                {
                    if (minValue > point.Y)
                        minValue = point.Y;

                    if (maxValue < point.Y)
                        maxValue = point.Y;
                }
            }

            // Side effect: the min/max marker series is rebuilt for the same range on every call.
            UpdateMinMaxValues(start, end);

            return new Tuple<double, double>(minValue, maxValue);
        }

        private bool IsInWindow(TrendValue value)
        {
            // With no window set, every value is accepted.
            return window == null || window.IsWithin(value.Timestamp);
        }

        public void ReplaceValues(IEnumerable<TrendValue> values)
        {
            // Trimming comes first so the index search below only sees points that will stay.
            ApplyWindow();

            var items = values.Where(IsInWindow).OrderBy(x => x.Timestamp).ToList();
            if (items.Count == 0)
                return;

            // Must run before conversion so the inserted copies and NaN breaks become data points.
            FillNSHoles(items);

            var first = items.First();
            var last = items.Last();
            var start = DateTimeAxis.CreateDataPoint(first.Timestamp, 0).X;
            var end = DateTimeAxis.CreateDataPoint(last.Timestamp, 0).X;

            // Insert position is found before removal; the points before start survive the
            // removal, so the index stays valid. If no point is at or after start, the batch is
            // appended when it begins after the last point, otherwise placed at index 0.
            var startIndex = LineSeries.Points.FindIndex(p => p.X >= start);
            if (startIndex < 0)
                startIndex = LineSeries.Points.Count > 0 && start > LineSeries.Points.Last().X ? LineSeries.Points.Count : 0;

            LineSeries.Points.RemoveAll(p => p.X >= start && p.X <= end);
            NSLineSeries.Points.RemoveAll(p => p.X >= start && p.X <= end);
            // Real-time points up to the batch end are dropped because historical data now covers
            // that span.
            RealTimeLineSeries.Points.RemoveAll(p => p.X <= end);

            var dataPoints = GetDataPoints(items);
            if (startIndex == LineSeries.Points.Count)
                LineSeries.Points.AddRange(dataPoints);
            else
                LineSeries.Points.InsertRange(startIndex, dataPoints);

            // Safe to rerun over the whole list: an inserted corner shares X with the point after
            // it and Y with the point before it, so both checks skip it next time.
            FillSteps(LineSeries.Points);

            ConnectHistoricalAndRealTimeSeries();

            UpdateActualValue(last);
        }

        /// <summary>
        /// Only for step curves: for each neighbouring pair differing by at least Epsilon in both X
        /// and Y, inserts a corner at the new X with the old Y. For example, (0,1),(10,5) becomes
        /// (0,1),(10,1),(10,5). The post-increment moves i onto the corner, so the loop resumes at
        /// the original current point.
        /// </summary>
        private void FillSteps(List<DataPoint> list)
        {
            if (CurveType != TrendCurveTypes.Step)
                return;

            for (int i = 1; i < list.Count; i++)
            {
                var prev = list[i - 1];
                var current = list[i];

                if (Math.Abs(prev.X - current.X) < AppConfiguration.Config.Epsilon)
                    continue;

                if (Math.Abs(prev.Y - current.Y) < AppConfiguration.Config.Epsilon)
                    continue;

                list.Insert(i++, new DataPoint(current.X, prev.Y));
            }
        }

        public void ReplaceRealTimeValues(List<TrendValue> values)
        {
            ApplyWindow();

            var items = values.Where(IsInWindow).OrderBy(x => x.Timestamp).ToList();
            if (items.Count == 0)
            {
                // Fallback for a single out-of-window value while the real-time line is still
                // empty and a window exists: two copies, 5 s after the left bound and at the right
                // bound, draw a flat line across the window.
                if (values.Count != 1 || window == null || RealTimeLineSeries.Points.Count > 0)
                    return;

                var item = values.First();
                items.Add(item.Copy(window.LeftBound.AddSeconds(5)));
                items.Add(item.Copy(window.RightBound)); 
            }

            var first = items.First();
            var last = items.Last();
            var start = DateTimeAxis.CreateDataPoint(first.Timestamp, 0).X;
            var end = DateTimeAxis.CreateDataPoint(last.Timestamp, 0).X;

            // Removal starts no earlier than the last historical X, and a batch ending before it
            // is ignored. For example, with the last historical X at 100, a batch spanning 90..120
            // removes from 100, while one spanning 80..95 returns early.
            var lastX = LineSeries.Points.Count == 0 ? Double.NaN : LineSeries.Points.Last().X;
            if (!double.IsNaN(lastX))
            {
                if (start < lastX)
                    start = lastX;

                if (end < lastX)
                    return;
            }

            var startIndex = RealTimeLineSeries.Points.FindIndex(p => p.X >= start);
            if (startIndex < 0)
                startIndex = RealTimeLineSeries.Points.Count > 0 && start > RealTimeLineSeries.Points.Last().X ? RealTimeLineSeries.Points.Count : 0;

            // Everything from start onward is replaced by the new batch.
            RealTimeLineSeries.Points.RemoveAll(p => p.X >= start);

            InsertRealTimeValues(startIndex, items);

            ConnectHistoricalAndRealTimeSeries();

            UpdateActualValue(last);
        }

        /// <summary>
        /// Extends the real-time line to "now" using the latest known value.
        /// </summary>
        public void FillRealTimeValue()
        {
            ApplyWindow();

            var lastItem = ActualValue.Value;

            if (lastItem == null)
                return;

            // With no points at all, a point at the local current time is added and seeds the
            // extents.
            if (PointsCount == 0)
            {
                var dummyPoint = DateTimeAxis.CreateDataPoint(DateTime.Now, Convert.ToDouble(lastItem.Value, CultureInfo.InvariantCulture));
                RealTimeLineSeries.Points.Add(dummyPoint);

                UpdateMinMax(lastItem, dummyPoint);
            }

            // Projects the stored timestamp by the UTC time elapsed since it was stored; a value
            // stamped 12:00:00 and stored 30 s ago lands at 12:00:30.
            var date = ActualValue.Value.Timestamp + (DateTime.UtcNow - actualValueLocalTime);

            RealTimeLineSeries.Points.Add(DateTimeAxis.CreateDataPoint(date, Convert.ToDouble(lastItem.Value, CultureInfo.InvariantCulture)));
            MaximumX = date;

            ConnectHistoricalAndRealTimeSeries();

            UpdateActualValue(lastItem.Copy(date));
        }

        /// <summary>
        /// Rebuilds the markers: the highest and lowest points in range (ties go to the later point
        /// because of &gt;= and &lt;=), plus the projected current value. Min is added only if it
        /// differs from max by more than Epsilon, and the current point only if it differs from
        /// both. With no point in range the series stays cleared.
        /// </summary>
        private void UpdateMinMaxValues(double start, double end)
        {
            MinMaxSeries.Points.Clear();
            DataPoint? minValue = null;
            DataPoint? maxValue = null;

            var items = LineSeries.Points.Where(x => x.X >= start && x.X <= end).Concat(RealTimeLineSeries.Points.Where(x => x.X >= start && x.X <= end));
            foreach (var point in items)
            {
                if (minValue == null)
                {
                    minValue = point;
                    maxValue = point;
                }
                else
                {
                    if (minValue.Value.Y >= point.Y)
                        minValue = point;

                    if (maxValue.Value.Y <= point.Y)
                        maxValue = point;
                }
            }

            if (minValue == null)
                return;

            var lastPoint = DateTimeAxis.CreateDataPoint(ActualValue.Value.Timestamp + (DateTime.UtcNow - actualValueLocalTime), Convert.ToDouble(ActualValue.Value.Value, CultureInfo.InvariantCulture)); 

            MinMaxSeries.Points.Add(maxValue.Value);
            if (Math.Abs(minValue.Value.Y - maxValue.Value.Y) > AppConfiguration.Config.Epsilon)
                MinMaxSeries.Points.Add(minValue.Value);

            if (Math.Abs(minValue.Value.Y - lastPoint.Y) > AppConfiguration.Config.Epsilon)
                if (Math.Abs(maxValue.Value.Y - lastPoint.Y) > AppConfiguration.Config.Epsilon)
                    MinMaxSeries.Points.Add(lastPoint);
        }

        /// <summary>
        /// UTC moment ActualValue was last replaced; the base for the forward projections above.
        /// </summary>
        private DateTime actualValueLocalTime;

        /// <summary>
        /// Rejects values older than the current one, and those with the same timestamp or the same
        /// value. Otherwise it stores the value, refreshes the legend title and, if the real-time
        /// line is empty, seeds it with one point that also feeds the extents.
        /// </summary>
        private void UpdateActualValue(TrendValue last)
        {
            Messager.LogTrace("[HISTORICALDATA]", $"Try UpdateActualValue. {last.VariableName}: {last.Timestamp.ToString("MM/dd/yyyy hh:mm:ss.fff tt")} > {last.Value}");

            if (ActualValue.Value != null && ActualValue.Value.Timestamp > last.Timestamp)
                return;

            if (ActualValue.Value != null)
            {
                if (ActualValue.Value.Timestamp == last.Timestamp || ActualValue.Value.Value == last.Value)
                {
                    Messager.LogTrace("[HISTORICALDATA]", "Same time & value!!!");
                    return;
                }
            }

            actualValueLocalTime = DateTime.UtcNow;

            ActualValue.Value = last;

            Messager.LogTrace("[HISTORICALDATA]", $"UpdateActualValue. {last.VariableName}: {last.Timestamp.ToString("MM/dd/yyyy hh:mm:ss.fff tt")} > {last.Value}");

            UpdateTitle(last);

            if (RealTimeLineSeries.Points.Count > 0)
                return;

            var dummyPoint = DateTimeAxis.CreateDataPoint(ActualValue.Value.Timestamp, Convert.ToDouble(ActualValue.Value.Value, CultureInfo.InvariantCulture));
            RealTimeLineSeries.Points.Add(dummyPoint); 

            UpdateMinMax(ActualValue.Value, dummyPoint);
        }

        /// <summary>
        /// For each non-Good value after the first, inserts a copy of the previous value at the bad
        /// value's timestamp and sets the bad value to NaN. For example, A(t1,5), B(t2,bad) becomes
        /// A(t1,5), A'(t2,5), B(t2,NaN), so the line runs flat to t2 and then breaks. A bad first
        /// value is left as it is. The caller's objects are changed in place.
        /// </summary>
        private void FillNSHoles(List<TrendValue> list)
        {
            for (var i = 0; i < list.Count; i++)
            {
                var current = list[i];
                if ((current.Quality == TrendValueQuality.Good) == false)
                {
                    if (i > 0)
                    {
                        var prev = list[i - 1].Copy(current.Timestamp);
                        list.Insert(i, prev);
                        current.Value = double.NaN;
                        i++;
                    }
                }
            }
        }

        private void FillNSLineSeries(List<TrendValue> items)
        {
            var prevItem = (TrendValue)null;
            foreach (var currentItem in items)
            {
                var isNS = currentItem.Quality == TrendValueQuality.Good == false;
                if (isNS && prevItem == null)
                {
                    prevItem = currentItem;
                    continue;
                }
                if (prevItem != null)
                {
                    var value = Convert.ToDouble(currentItem.Value, CultureInfo.InvariantCulture);
                    var fromPoint = DateTimeAxis.CreateDataPoint(prevItem.Timestamp, value);
                    var toPoint = DateTimeAxis.CreateDataPoint(currentItem.Timestamp, value);
                    var breakPoint = DateTimeAxis.CreateDataPoint(currentItem.Timestamp, Double.NaN);
                    NSLineSeries.Points.Add(fromPoint);
                    NSLineSeries.Points.Add(toPoint);
                    NSLineSeries.Points.Add(breakPoint);
                    prevItem = null;
                }
            }
        }

        /// <summary>
        /// Prepends the last historical point unless the real-time line already starts there
        /// (within 1e-6 in X and Y), so the two lines meet and repeated calls add no duplicates.
        /// </summary>
        private void ConnectHistoricalAndRealTimeSeries()
        {
            if (LineSeries.Points.Count == 0 || RealTimeLineSeries.Points.Count == 0)
                return;

            var lastHistoryPoint = LineSeries.Points.LastOrDefault();
            var firstRealTimePoint = RealTimeLineSeries.Points.FirstOrDefault();

            if ((Math.Abs(firstRealTimePoint.X - lastHistoryPoint.X) > 0.000001) || (Math.Abs(firstRealTimePoint.Y - lastHistoryPoint.Y) > 0.000001))
                RealTimeLineSeries.Points.Insert(0, lastHistoryPoint);
        }

        /// <summary>
        /// The query is lazy: UpdateMinMax runs only while AddRange or InsertRange enumerates it,
        /// after resetExtents has been set here.
        /// </summary>
        private IEnumerable<DataPoint> GetDataPoints(IEnumerable<TrendValue> items)
        {
            // When the series are empty, the first point of this batch restarts the extents.
            resetExtents = PointsCount == 0;
            return items.Select(item =>
            {
                var value = Convert.ToDouble(item.Value, CultureInfo.InvariantCulture);
                var dataPoint = DateTimeAxis.CreateDataPoint(item.Timestamp, value);
                UpdateMinMax(item, dataPoint);
                return dataPoint;
            }).OrderBy(p => p.X);
        }

        private void UpdateMinMax(TrendValue item, DataPoint dataPoint)
        {
            // NaN breaks from FillNSHoles do not affect the extents.
            if (Double.IsNaN(dataPoint.X) || Double.IsNaN(dataPoint.Y))
                return;

            var count = PointsCount;
            // A count of 1, or the first point of a batch loaded into empty series, means this is
            // the first point, so the extents restart from it instead of keeping stale values.
            var first = count == 1 || resetExtents;
            resetExtents = false;
            // Example: empty series, then a batch with Y values 3, 8, 1 gives all extents 3 from
            // the first point, then MaximumY 8 and MinimumY 1.
            if (first || MinimumX > item.Timestamp) MinimumX = item.Timestamp;
            if (first || MaximumX < item.Timestamp) MaximumX = item.Timestamp;
            if (first || MinimumY > dataPoint.Y) MinimumY = dataPoint.Y;
            if (first || MaximumY < dataPoint.Y) MaximumY = dataPoint.Y;
        }

        private bool resetExtents;

        private void InsertRealTimeValues(int startIndex, IEnumerable<TrendValue> items)
        {
            var index = startIndex;
            // A negative index is clamped to 0.
            if (index < 0)
                index = 0;

            var dataPoints = GetDataPoints(items);
            if (index == RealTimeLineSeries.Points.Count)
                RealTimeLineSeries.Points.AddRange(dataPoints);
            else
                RealTimeLineSeries.Points.InsertRange(index, dataPoints);

            FillSteps(RealTimeLineSeries.Points);
        }

        private void UpdateTitle(TrendValue lastItem)
        {
            // The legend shows the latest value's label and number through the resource format;
            // TryFormat is given the value converted with the invariant culture.
            this.LineSeries.Title = Misc.TryFormat(AppResources.LabelTrendLegendValue, lastItem.Label, Convert.ToDouble(lastItem.Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Null means no trimming and all values accepted.
        /// </summary>
        private TrendAreaX window;

        public void SetWindow(TrendAreaX area)
        {
            window = area;
            // Trims existing points immediately rather than waiting for the next update.
            ApplyWindow();
        }

        private void ApplyWindow()
        {
            if (window == null)
                return;

            // Running mode keeps only points newer than now minus PeriodMinutes (60 drops anything
            // older than an hour), with no upper bound. Fixed mode keeps [MinimumValueX,
            // MaximumValueX]. The min/max markers are not trimmed.
            if (window.RunningModeX)
            {
                var start = DateTimeAxis.CreateDataPoint(DateTime.Now.AddMinutes(-window.PeriodMinutes), 0).X;

                LineSeries.Points.RemoveAll(p => p.X < start);
                NSLineSeries.Points.RemoveAll(p => p.X < start);
                RealTimeLineSeries.Points.RemoveAll(p => p.X < start);
            }
            else
            {
                var start = DateTimeAxis.CreateDataPoint(window.MinimumValueX, 0).X;
                var end = DateTimeAxis.CreateDataPoint(window.MaximumValueX, 0).X;

                LineSeries.Points.RemoveAll(p => p.X < start || p.X > end);
                NSLineSeries.Points.RemoveAll(p => p.X < start || p.X > end);
                RealTimeLineSeries.Points.RemoveAll(p => p.X < start || p.X > end);
            }
        }
    }
}
