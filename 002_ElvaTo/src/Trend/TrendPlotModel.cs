/*
 * Shows trend curves for a set of variables on an OxyPlot chart, with historical data from one
 * provider and live samples from another. Assigning CurrentAreaX runs LoadDataX inside a
 * CriticalWorker. That sets each curve's window, resets the X axis, starts or stops real-time
 * polling and subscribes every variable for history. Provider events route samples to one
 * CurveViewModel per variable and recompute the axes, which set the shared changed flag that a
 * one-second timer reads to redraw on the main thread. Dispose raises the disposed flag that every
 * async path re-checks after an await, then detaches and drops both providers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using Net.Shared.Property;
using OxyPlot;
using OxyPlot.Xamarin.Forms;
using ElvaTo.Core;
using ElvaTo.Core.Const;
using ElvaTo.Exceptions;
using ElvaTo.Helpers;
using ElvaTo.Models;
using ElvaTo.Trend.Dependencies;
using ElvaTo.Trend.Interfaces;
using ElvaTo.Trend.Models;
using ElvaTo.WebClient.Const;
using ElvaTo.WebServices.HistoricalData.Models.Trend;
using ElvaTo.WebServices.RealTimeData.Models;
using Xamarin.Forms;
using Axis = OxyPlot.Axes.Axis;
using DateTimeAxis = OxyPlot.Axes.DateTimeAxis;
using LinearAxis = OxyPlot.Axes.LinearAxis;

namespace ElvaTo.Trend
{
    public partial class TrendPlotModel : PlotModel, IDisposable
    {
        /// <summary>
        /// Filled by Initialize; LoadHistoryTrends removes entries whose subscription is rejected
        /// as unknown or wrongly parameterised.
        /// </summary>
        private List<TrendVariable> _variables = new List<TrendVariable>();
        /// <summary>
        /// Both providers are set to null by Dispose, which is why later code null-checks them even
        /// after an await.
        /// </summary>
        private ITrendProvider TrendProvider;
        private IHistoricalTrendProvider HistoricalTrendProvider;
        /// <summary>
        /// Runs the body of LoadDataX with a cancellation token; Dispose cancels it.
        /// </summary>
        private readonly CriticalWorker worker = new CriticalWorker();

        /// <summary>
        /// Volatile because it is read from the timer callback, main-thread posts and async
        /// continuations as well as the caller's thread.
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// When false, a running window never starts live polling and only history is requested.
        /// </summary>
        private readonly bool _useRealTimeDataService;
        /// <summary>
        /// Set by both axis refresh methods; the one-second timer redraws while it is true.
        /// </summary>
        private bool changed;
        /// <summary>
        /// Turned on when the newest data lands near the right edge of the X axis, so the axis
        /// keeps following new data; a touch turns it off.
        /// </summary>
        private bool autoRunningModeEnabled;
        private readonly OxyColor _gridColor = Color.FromHex(AppHexColors.Shadow03).ToOxyColor();
        private readonly OxyColor _gridColorSemitransparent = Color.FromHex(AppHexColors.Graphite04)
            .MultiplyAlpha(0.3).ToOxyColor();

        /// <summary>
        /// Curve palette; each themed entry falls back to grey when it equals Theme40, so the first
        /// colour is not repeated.
        /// </summary>
        private readonly List<OxyColor> _colors = new List<OxyColor>
        {
            Color.FromHex(AppHexColors.Theme40).ToOxyColor(),

            (AppHexColors.Theme40 != AppHexColors.RedTheme[2])
                ? Color.FromHex(AppHexColors.RedTheme[2]).ToOxyColor()
                : Color.FromHex(AppHexColors.RegularGrey07).ToOxyColor(),

            (AppHexColors.Theme40 != AppHexColors.BlueTheme[2])
                ? Color.FromHex(AppHexColors.BlueTheme[2]).ToOxyColor()
                : Color.FromHex(AppHexColors.RegularGrey07).ToOxyColor(),

            (AppHexColors.Theme40 != AppHexColors.OrangeTheme[2])
                ? Color.FromHex(AppHexColors.OrangeTheme[2]).ToOxyColor()
                : Color.FromHex(AppHexColors.RegularGrey07).ToOxyColor(),

            (AppHexColors.Theme40 != AppHexColors.GreenTheme[2])
                ? Color.FromHex(AppHexColors.GreenTheme[2]).ToOxyColor()
                : Color.FromHex(AppHexColors.RegularGrey07).ToOxyColor(),

            (AppHexColors.Theme40 != AppHexColors.PurpleTheme[2])
                ? Color.FromHex(AppHexColors.PurpleTheme[2]).ToOxyColor()
                : Color.FromHex(AppHexColors.RegularGrey07).ToOxyColor(),
            OxyColors.LightGoldenrodYellow,
            OxyColors.Bisque
        };

        public LinearAxis YAxis { get; private set; }
        public DateTimeAxis XAxis { get; private set; }

        /// <summary>
        /// Raised after the variable has already been removed from the list.
        /// </summary>
        public event EventHandler<TrendVariable> OnUnknownVariable;

        /// <summary>
        /// Lazily projected, so enumeration reflects the list at the time it is read.
        /// </summary>
        public IEnumerable<string> Variables => _variables.Select(x => x.VariableName);

        public ValueProperty<TrendAreaX> CurrentAreaX { get; private set; }
        public ValueProperty<TrendAreaY> CurrentAreaY { get; private set; }
        public ValueProperty<bool> Loading { get; set; }

        public ObservableCollection<CurveViewModel> TrendCollection { get; set; }
        public double? ViewHeight { get; internal set; }

        public TrendPlotModel(bool useRealTimeDataService = true)
        {
            _useRealTimeDataService = useRealTimeDataService;

            CurrentAreaX = new ValueProperty<TrendAreaX>();
            // Runs LoadDataX with the old and new areas; a null new area is ignored there, which
            // Initialize relies on.
            CurrentAreaX.AfterPropertyChanging += (o, n) => LoadDataX(o, n);
            CurrentAreaY = new ValueProperty<TrendAreaY>();
            CurrentAreaY.PropertyChanged += (s, e) =>
            {
                // Vertical zooming is allowed only in Free mode; other modes let RefreshAxisY own
                // the range.
                YAxis.IsZoomEnabled = CurrentAreaY.Value.ModeY == TrendAreaY.Modes.Free;
                RefreshAxisY();
            };

            Loading = new ValueProperty<bool>();

            TrendProvider = new TrendProvider();
            HistoricalTrendProvider = new HistoricalTrendProvider();

            TrendCollection = new ObservableCollection<CurveViewModel>();

            // Live and historical samples arrive on separate handlers: one fills real-time series,
            // the other replaces history.
            TrendProvider.ValuesReceived += _provider_TrendsReceived;
            HistoricalTrendProvider.ValuesReceived += _provider_HistoryTrendsReceived;

            // Axes must exist before any axis refresh, since both refresh methods read YAxis or
            // XAxis directly.
            InitYAxis();
            InitXAxis();
            InitLayout();
            
            TouchCompleted += TrendPlotModel_TouchCompleted;

            // Periodic check for changes 
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (changed)
                    RefreshView();
                return !disposed;
            });
        }

        private void InitLayout()
        {
            IsLegendVisible = false;
            PlotAreaBorderThickness = new OxyThickness(0);
            PlotAreaBorderColor = Color.FromHex(AppHexColors.Black01).ToOxyColor();
            Padding = new OxyThickness(12, 12, 0, 0);

            Background = Color.Transparent.ToOxyColor();
        }

        private void InitYAxis()
        {
            // Zoom is off by default and is switched on only when CurrentAreaY enters Free mode.
            YAxis = new LinearAxis
            {
                Position = OxyPlot.Axes.AxisPosition.Left,
                Key = "Yaxis",
                TicklineColor = _gridColor,
                TextColor = _gridColor,
                MajorGridlineStyle = LineStyle.Solid,
                MaximumPadding = 0,
                MinimumPadding = 0,
                ExtraGridlineColor = _gridColorSemitransparent,
                AxislineColor = _gridColorSemitransparent,
                MajorGridlineColor = _gridColorSemitransparent,
                IsZoomEnabled = false
            };
            Axes.Add(YAxis);
        }

        private void InitXAxis()
        {
            // IntervalLength starts at 30 and is retuned in RefreshView from the label format and
            // the visible span.
            XAxis = new DateTimeAxis
            {
                Position = OxyPlot.Axes.AxisPosition.Bottom,
                Key = "Xaxis",
                MaximumPadding = 0,
                MinimumPadding = 0,
                TickStyle = OxyPlot.Axes.TickStyle.Crossing,
                TicklineColor = _gridColor,
                TextColor = _gridColor,
                IntervalLength = 30,
                IntervalType = OxyPlot.Axes.DateTimeIntervalType.Auto,
                ExtraGridlineColor = _gridColorSemitransparent,
                AxislineColor = _gridColorSemitransparent
            };
            Axes.Add(XAxis);
        }

        /// <summary>
        /// Retunes X label spacing and then redraws. For example, a "yyyy" format over fewer than
        /// 3000 days gives 1, and a span under five minutes gives 56. Otherwise it uses seven units
        /// per format character with a floor of 30, so "HH:mm" gives max(30, 35) = 35.
        /// </summary>
        private void RefreshView()
        {
            try
            {
                if (disposed)
                    return;

                if (XAxis != null)
                {
                    if (XAxis.ActualStringFormat == "yyyy")
                    {
                        if ((OxyPlot.Axes.DateTimeAxis.ToDateTime(XAxis.ActualMaximum) - OxyPlot.Axes.DateTimeAxis.ToDateTime(XAxis.ActualMinimum)).TotalDays < 3000)
                            XAxis.IntervalLength = 1;
                        else
                            XAxis.IntervalLength = 40;
                    }
                    else if (OxyPlot.Axes.DateTimeAxis.ToDateTime(XAxis.ActualMaximum) - OxyPlot.Axes.DateTimeAxis.ToDateTime(XAxis.ActualMinimum) < TimeSpan.FromMinutes(5))
                        XAxis.IntervalLength = 56;

                    else
                        XAxis.IntervalLength = string.IsNullOrEmpty(XAxis.ActualStringFormat) ? 30 : Math.Max(30, XAxis.ActualStringFormat.Length * 7);
                }

                if (disposed)
                    return;

                // The post runs later on the UI thread, so disposed is checked again inside before
                // each invalidation.
                AsyncHelper.PostInMainThread(() =>
                {
                    if (disposed)
                        return;

                    InvalidatePlot(true);

                    if (disposed)
                        return;

                    // Both the model and its attached view are invalidated; PlotView may be null
                    // when no view is attached.
                    PlotView?.InvalidatePlot(true);
                });
            }
            catch (Exception ex)
            {
                Messager.LogError("[HISTORICALDATA]", ex, "RefreshView: " + ex.Message);
            }
        }

        /// <summary>
        /// In running mode the window ends at the newest sample across all curves and starts
        /// PeriodMinutes earlier, or five minutes when that is zero. Otherwise the stored area
        /// limits are used.
        /// </summary>
        public void RefreshAxisX(bool forceRefresh = false)
        {
            var currentArea = CurrentAreaX.Value ?? new TrendAreaX();

            var from = currentArea.MinimumValueX;
            var to = currentArea.MaximumValueX;

            if (currentArea.RunningModeX)
            {
                if (TrendCollection != null)
                {
                    if (TrendCollection.Where(x => x.PointsCount > 0).Any())
                    {
                        var minutes = currentArea.PeriodMinutes == 0 ? 5 : currentArea.PeriodMinutes;
                        var min = TrendCollection.Where(x => x.PointsCount > 0).Min(x => x.MinimumX);
                        var max = TrendCollection.Where(x => x.PointsCount > 0).Max(x => x.MaximumX);

                        to = max;
                        from = max.AddMinutes(-minutes);
                    }
                }
            }

            // The thresholds are one twentieth of the visible width on either side of the current
            // right edge.
            var maxValue = DateTimeAxis.ToDouble(to);
            var windowWidth = XAxis.ActualMaximum - XAxis.ActualMinimum;
            var minRefreshIncrement = windowWidth / 20.0;
            var minThreshold = XAxis.ActualMaximum - minRefreshIncrement;
            var maxThreshold = XAxis.ActualMaximum + minRefreshIncrement;

            // A forced refresh shows exactly the area window plus a right margin of one twentieth
            // of its width; for 10:00–10:20 the axis runs 10:00–10:21.
            if (forceRefresh)
            {
                var windowMax = maxValue;
                var windowMin = DateTimeAxis.ToDouble(from);
                XAxis.Maximum = windowMax + (windowMax - windowMin) / 20.0;
                XAxis.Minimum = windowMin;
                XAxis.Reset(); // reset to fit series
                Messager.LogTrace("[HISTORICALDATA]", string.Format("XAxis.Reset: {0}-{1}", XAxis.Minimum, XAxis.Maximum));
                changed = true;
            }
            else if ((autoRunningModeEnabled || (maxValue > minThreshold && maxValue < maxThreshold)))
            {
                autoRunningModeEnabled = true;
                var windowMax = maxValue;
                // Keeps the visible width W: the data end M gets a margin of W/21, and the start
                // is placed at M − 20W/21, so the total width stays W.
                var windowMin = windowMax - windowWidth * 20.0 / 21.0;
                XAxis.Maximum = windowMax + (windowMax - windowMin) / 20.0;
                XAxis.Minimum = windowMin;
                XAxis.Reset(); // reset to fit series
                Messager.LogTrace("[HISTORICALDATA]", string.Format("XAxis.Reset: {0}-{1}", XAxis.Minimum, XAxis.Maximum));
                changed = true;
            }
        }


        public void RefreshAxisY()
        {
            // Height stays at -1, so the pixel-based branches below are not taken and padding is a
            // fixed fraction of the data range.
            double height = -1;

            var currentArea = CurrentAreaY.Value ?? new TrendAreaY();

            var minimumValue = currentArea.MinimumValueY;
            var maximumValue = currentArea.MaximumValueY;

            // Fixed mode keeps the stored limits; other modes use the min and max of curve data
            // inside the visible X range.
            if (currentArea.ModeY != TrendAreaY.Modes.Fixed)
            {
                if (TrendCollection != null)
                {
                    if (TrendCollection.Where(x => x.PointsCount > 0).Any())
                    {
                        var pair = GetVisibleMinMax();

                        minimumValue = pair.Item1;
                        maximumValue = pair.Item2;
                    }
                }
            }

            // Example: data 10..30 gives a range of 20, a top pad of 1 and a bottom pad of 0.5, so
            // the axis runs 9.5..31. Flat data still gets at least 0.01 on each side.
            var temp = Math.Abs(maximumValue - minimumValue);

            // the following numbers are only valid if the control is square
            // y range pr pixel is temp * 60 / height
            // y step for 50px = temp * 50 / height
            var topCorrection = Math.Max(0.01, height < 1 ? temp / 20 : temp * 30 / height);
            var bottomCorrection = Math.Max(0.01, height < 1 ? temp / 40 : temp * 15 / height);

            // The absolute limits are set too, so panning cannot move past the padded range.
            YAxis.AbsoluteMaximum = maximumValue + topCorrection;
            YAxis.AbsoluteMinimum = minimumValue - bottomCorrection;
            YAxis.Maximum = maximumValue + topCorrection;
            YAxis.Minimum = minimumValue - bottomCorrection;
            if (height > 1 && temp > AppConfiguration.Config.Epsilon)
                YAxis.MajorStep = temp / Math.Floor(height / 60);

            YAxis.Reset(); // reset to fit series
            changed = true;
        }

        /// <summary>
        /// Builds one TrendVariable per name, all bound to the same server.
        /// </summary>
        public void Initialize(TaldaTec server, IEnumerable<string> variables)
        {
            _variables.Clear();

            foreach (string variable in variables)
                _variables.Add(new TrendVariable(variable, server));

            // A changed variable set stops live polling so subscriptions are rebuilt when
            // LoadDataX runs.
            if (RemoveObsoleteTrends())
                StopRunningMode();

            // Setting null first makes the next assignment a change even when the area was already
            // Default, so LoadDataX runs again; the null itself is ignored there.
            CurrentAreaX.Value = null;
            CurrentAreaX.Value = TrendAreaX.Default;
            CurrentAreaY.Value = TrendAreaY.Auto;
        }

        public void Initialize(IEnumerable<TrendVariable> variables)
        {
            // ToList takes its own list, so later removals for unknown variables do not touch the
            // caller's sequence.
            _variables = variables.ToList();

            if (RemoveObsoleteTrends())
                StopRunningMode();

            CurrentAreaX.Value = null;
            CurrentAreaX.Value = TrendAreaX.Default;
            CurrentAreaY.Value = TrendAreaY.Auto;
        }

        /// <summary>
        /// A curve owns four series in the plot; all of them are removed along with the curve.
        /// </summary>
        private void RemoveSeries(CurveViewModel curveViewModel)
        {
            TrendCollection.Remove(curveViewModel);

            Series.Remove(curveViewModel.LineSeries);
            Series.Remove(curveViewModel.NSLineSeries);
            Series.Remove(curveViewModel.RealTimeLineSeries);
            Series.Remove(curveViewModel.MinMaxSeries);
        }

        /// <summary>
        /// Compares names case-insensitively and returns true if any curve was removed or any
        /// variable has no curve yet. Example: variables {A, B} with curves {a, C} removes C,
        /// counts B as added, and returns true.
        /// </summary>
        private bool RemoveObsoleteTrends()
        {
            var vars = _variables.Select(x => x.VariableName).ToList();

            // Same lock as GetCurveViewModel, so curve creation and removal do not interleave.
            lock (TrendCollection)
            {
                var del = TrendCollection.Where(t => vars.Contains(t.Name.Value, StringComparer.CurrentCultureIgnoreCase) == false).ToList();
                foreach (var d in del)
                    RemoveSeries(d);

                int add = vars.Except(TrendCollection.Select(t => t.Name.Value), StringComparer.CurrentCultureIgnoreCase).Count();

                return (del.Count + add) > 0;
            }
        }

        /// <summary>
        /// Any touch stops the X axis from following live data; the Y axis is refit when it is in
        /// Auto mode or not set.
        /// </summary>
        private void TrendPlotModel_TouchCompleted(object sender, OxyTouchEventArgs e)
        {
            autoRunningModeEnabled = false;
            if (CurrentAreaY.Value == null || CurrentAreaY.Value.ModeY == TrendAreaY.Modes.Auto)
            {
                RefreshAxisY();
            }
        }

        /// <summary>
        /// Async void, so every exception is caught here. On success, Loading is cleared by the
        /// provider handlers rather than here.
        /// </summary>
        public async void LoadDataX(TrendAreaX oldArea, TrendAreaX newArea)
        {
            try
            {
                if (newArea == null)
                    return;
                Loading.Value = true;

                await worker.DoWork(async token =>
                {
                    // Reads the current property value, not newArea, and writes the resolved range
                    // back into that same object.
                    var currentArea = CurrentAreaX.Value;
                    var begin = currentArea.MinimumValueX;
                    var end = currentArea.MaximumValueX;
                    var running = currentArea.RunningModeX;

                    // A default area takes its start, end and running flag from the user's
                    // quick-time preference.
                    if (currentArea.IsDefault)
                        QuickTimePicker.CalculateStartAndEnd(AppConfiguration.Config.TrendTimePreference, out begin, out end, out running);

                    currentArea.MinimumValueX = begin;
                    currentArea.MaximumValueX = end;
                    currentArea.RunningModeX = running;
                    // PeriodMinutes is the window length used later to keep a running window the
                    // same width.
                    currentArea.PeriodMinutes = (end - begin).TotalMinutes;

                    foreach (var item in TrendCollection)
                        item.SetWindow(currentArea);

                    // The order matters: curves get the window, the axis is reset to it, live
                    // polling is switched, and only then is history requested.
                    RefreshAxisX(true);

                    if (running && _useRealTimeDataService)
                        await StartRunningMode();
                    else
                        StopRunningMode();

                    if (token.IsCancellationRequested)
                        return;

                    await LoadHistoryTrends(begin, end, token);
                });
            }
            catch (OperationCanceledException)
            {
                if (disposed)
                    return;
                Loading.Value = false;
            }
            catch (Exception ex)
            {
                if (disposed)
                    return;
                Loading.Value = false;
                Messager.LogError("[HISTORICALDATA]", string.Format("Unable to load trends: {0}", ex));
            }
        }

        /// <summary>
        /// Live subscriptions are grouped by account, one per account. Variables A and B on one
        /// account and C on another give two subscriptions.
        /// </summary>
        private async Task StartRunningMode()
        {
            if (TrendProvider != null && !TrendProvider.IsRunning)
            {
                TrendProvider?.StartPolling();
                await Task.WhenAll(_variables.GroupBy(x => x.Account).Select(async g => await TrendProvider.AddSubscription(
                    new VariableSubscription(g.Key, g.Select(y => y.VariableName).ToList()))));

                if (disposed)
                    return;
            }

            // Historical polling is started separately, so it starts even when live polling was
            // already running.
            if (HistoricalTrendProvider != null && !HistoricalTrendProvider.IsRunning)
                HistoricalTrendProvider.StartPolling();
        }

        private void StopRunningMode()
        {
            HistoricalTrendProvider?.StopPolling();
            if (TrendProvider != null)
            {
                TrendProvider.StopPolling();
                // Subscription removal is not awaited; SilentRun runs it in the background.
                TrendProvider.RemoveSubscriptions().SilentRun();
            }
        }

        /// <summary>
        /// Clears old historical subscriptions, subscribes each variable again, then requests the
        /// range; results come back through ValuesReceived.
        /// </summary>
        private async Task LoadHistoryTrends(DateTime beginDate, DateTime endDate, CancellationToken token)
        {
            if (HistoricalTrendProvider == null)
                return;

            await HistoricalTrendProvider.RemoveSubscriptions();

            // Dispose can null the provider during the await above, so it is checked again.
            if (HistoricalTrendProvider == null)
                return;

            if (disposed)
                return;

            if (token.IsCancellationRequested)
                return;

            // Iterates a snapshot because the catch block removes failing variables from
            // _variables while the tasks run.
            await Task.WhenAll(_variables.ToList().Select(async variable =>
            {
                try
                {
                    await HistoricalTrendProvider.AddSubscription(new TrendVariableSubscription(variable.Account,
                        variable.VariableName)
                    {
                        TrendRequestParameters =
                        {
                            AggregateFunction = TrendAggregateFunction.WindowPixelSize,
                            AggregateParam1 = 50
                        }
                    });
                }
                catch (BrareTec ex)
                {
                    // Only wrong-parameter and unknown-variable errors drop the variable. Other
                    // errors are rethrown, fail WhenAll and end in LoadDataX's catch.
                    if (ex.Result == ResultCode.E_WrongParameter || ex.Result == ResultCode.E_UnknownVariable)
                    {
                        _variables.Remove(variable);
                        OnUnknownVariable?.Invoke(this, variable);
                    }
                    else
                        throw;
                }
            }));

            if (disposed)
                return;

            if (token.IsCancellationRequested)
                return;

            // The token is passed on, so a newer load or Dispose can cancel this request.
            HistoricalTrendProvider?.RequestTrendHistory(beginDate, endDate, token);
        }

        /// <summary>
        /// Merges each curve's min and max within the visible X range; (1, 5) and (0, 3) give (0,
        /// 5). Aggregate throws on an empty sequence, so callers first check that some curve has
        /// points.
        /// </summary>
        public Tuple<double, double> GetVisibleMinMax()
        {
            return TrendCollection
                .Where(x => x.PointsCount > 0)
                .Select(x => x.GetMinMaxWithinRange(XAxis.ActualMinimum, XAxis.ActualMaximum))
                .Aggregate((a, b) => new Tuple<double, double>(Math.Min(a.Item1, b.Item1), Math.Max(a.Item2, b.Item2)));
        }

        /// <summary>
        ///     An actual minimum and maximum of all series in the plot, or if not available, the current limits of the Y axis.
        /// </summary>
        public Tuple<double, double> GetActualMinMax()
        {
            var currentArea = CurrentAreaY.Value ?? new TrendAreaY();
            var minimumValue = currentArea.MinimumValueY;
            var maximumValue = currentArea.MaximumValueY;

            if (currentArea.ModeY != TrendAreaY.Modes.Fixed)
            {
                if (TrendCollection != null)
                {
                    if (TrendCollection.Where(x => x.PointsCount > 0).Any())
                    {
                        var pair = GetVisibleMinMax();
                        minimumValue = pair.Item1;
                        maximumValue = pair.Item2;
                    }
                }
            }
            // A NaN from the area or the curves falls back to the Y axis's current actual limit.
            if (double.IsNaN(minimumValue))
                minimumValue = YAxis.ActualMinimum;
            if (double.IsNaN(maximumValue))
                maximumValue = YAxis.ActualMaximum;

            return new Tuple<double, double>(minimumValue, maximumValue);
        }

        /// <summary>
        /// Same running-window rule as RefreshAxisX. Unset dates fall back to the last five minutes
        /// up to now.
        /// </summary>
        public Tuple<DateTime, DateTime> GetActualDateTimeMinMax()
        {
            var currentArea = CurrentAreaX.Value ?? new TrendAreaX();

            var from = currentArea.MinimumValueX;
            var to = currentArea.MaximumValueX;

            if (currentArea.RunningModeX)
            {
                if (TrendCollection != null)
                {
                    if (TrendCollection.Where(x => x.PointsCount > 0).Any())
                    {
                        var minutes = currentArea.PeriodMinutes == 0 ? 5 : currentArea.PeriodMinutes;
                        var min = TrendCollection.Where(x => x.PointsCount > 0).Min(x => x.MinimumX);
                        var max = TrendCollection.Where(x => x.PointsCount > 0).Max(x => x.MaximumX);

                        to = max;
                        from = max.AddMinutes(-minutes);
                    }
                }
            }

            if (from == default(DateTime))
                from = DateTime.Now.AddMinutes(-5);
            if (to == default(DateTime))
                to = DateTime.Now;

            return new Tuple<DateTime, DateTime>(from, to);
        }

        /// <summary>
        /// Matches names ignoring case and creates a series when none matches. The lock keeps two
        /// callers from creating two curves for one name.
        /// </summary>
        private CurveViewModel GetCurveViewModel(TrendValue sample)
        {
            lock (TrendCollection)
            {
                var curveViewModel = TrendCollection.FirstOrDefault(x => string.Equals(x.Name.Value, sample.VariableName, StringComparison.CurrentCultureIgnoreCase)) ?? CreateNewSeries(sample);

                return curveViewModel;
            }
        }

        private void _provider_HistoryTrendsReceived(object sender, List<TrendValue> values)
        {
            try
            {
                // Grouping by lower-cased name sends mixed-case samples of one variable to the
                // same curve; ReplaceValues replaces its history.
                foreach (var group in values.GroupBy(x => x.VariableName.ToLowerInvariant()))
                    GetCurveViewModel(group.First())?.ReplaceValues(group.ToList());

                if (TrendCollection != null)
                {
                    if (TrendCollection.Where(x => x.PointsCount > 0).Any())
                    {
                        RefreshAxisX();
                        // Y is refit only in Auto mode, so Fixed and Free ranges are left as the
                        // user set them.
                        if (CurrentAreaY.Value.ModeY == TrendAreaY.Modes.Auto)
                        {
                            RefreshAxisY();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Messager.LogError("[HISTORICALDATA]", "HistoryTrendsReceived Error: " + ex.Message);
            }
            finally
            {
                // Runs on errors too, so the loading indicator always ends after a batch.
                Loading.Value = false;
            }
        }

        private void _provider_TrendsReceived(object sender, List<TrendValue> values)
        {
            try
            {
                // After the loop, lines holds only the curves that got no sample in this batch;
                // each of those is given a filled real-time value instead.
                var lines = TrendCollection.ToList();

                foreach (var group in values.GroupBy(x => x.VariableName.ToLowerInvariant()))
                {
                    lines.RemoveAll(x => string.Equals(x.Name.Value, group.Key, StringComparison.OrdinalIgnoreCase));
                    GetCurveViewModel(group.First())?.ReplaceRealTimeValues(group.ToList());
                }


                foreach (var curveViewModel in lines)
                    curveViewModel.FillRealTimeValue();

                if (TrendCollection != null)
                {
                    if (TrendCollection.Where(x => x.PointsCount > 0).Any())
                    {
                        RefreshAxisX();
                        if (CurrentAreaY.Value.ModeY == TrendAreaY.Modes.Auto)
                        {
                            RefreshAxisY();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Messager.LogError("[HISTORICALDATA]", "TrendsReceived Error: " + ex.Message);
            }
            finally
            {
                // Live batches also clear Loading, so the first batch from either provider ends
                // the indicator.
                Loading.Value = false;
            }
        }

        public void Dispose()
        {
            Messager.LogTrace("[HISTORICALDATA]", "TrendPlotModel Dispose");

            // Set first so timer ticks, posted redraws and awaiting loads stop at their next
            // check.
            disposed = true;

            worker?.Cancel();

            if (TrendProvider != null)
            {
                // Handlers are detached before disposal so no late batch reaches this model. The
                // fields are then nulled, which the null checks in the async paths depend on.
                TrendProvider.ValuesReceived -= _provider_TrendsReceived;
                (TrendProvider as IDisposable)?.Dispose();
                TrendProvider = null;
            }

            if (HistoricalTrendProvider != null)
            {
                HistoricalTrendProvider.ValuesReceived -= _provider_HistoryTrendsReceived;
                (HistoricalTrendProvider as IDisposable)?.Dispose();
                HistoricalTrendProvider = null;
            }
        }
    }
}
