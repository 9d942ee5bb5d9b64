/*
 * Lays out an OxyPlot chart, a loading spinner and three slide-in side panels (curve list, Y
 * scaling, time frame) in a two-by-two grid and drives them from a TrendPlotModel. Setting
 * PlotModel wires the model's collection and loading events and attaches it to the chart; Cleanup
 * undoes this and disposes the model, so the view owns whatever model it is given. Toolbar actions
 * and panel events set _openedPanel or the model's X and Y areas, and each change of panel or
 * orientation goes through RefreshLayout, which places the panels below the chart in portrait and
 * to its right in landscape.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Net.Shared.Helpers;
using OxyPlot.Xamarin.Forms;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Resources;
using ElvaTo.Trend.EventArgs;
using ElvaTo.Trend.Models;
using Xamarin.Forms;
using PlotModel = OxyPlot.PlotModel;

namespace ElvaTo.Trend.Page
{
    public class TrendContentView : ContentView, IDisposable, IDisappearable
    {
        public CurveSelectorView CurveSelectorView;
        public TrendScaleView ScaleView;
        public SvTimeFrameView TimeFrameView;

        /// <summary>
        /// Which side panel is open: 0 none, 1 curve selector, 2 scale, 3 time frame. Being a
        /// single number, it allows at most one open panel.
        /// </summary>
        private int _openedPanel;
        public ActivityIndicator LoadingIndicator;
        public PlotView PlotView;
        private TrendPlotModel _plotModel;
        public TrendPlotModel PlotModel
        {
            get => _plotModel;
            set
            {
                // A null model is ignored rather than clearing the view; clearing goes through
                // Cleanup.
                if (value == null) return;
                // Detaches and disposes the previous model before the new one is stored.
                Cleanup();
                _plotModel = value;

                BindingContext = _plotModel;
                _plotModel.TrendCollection.CollectionChanged += TrendCollection_CollectionChanged;
                _plotModel.Loading.PropertyChanged += Loading_PropertyChanged;
                // Both handlers are run once by hand so the spinner, chart enabling and chart
                // visibility match the new model's current state; they ignore their arguments.
                Loading_PropertyChanged(null, null);
                TrendCollection_CollectionChanged(null, null);
                Messager.LogTrace("[HISTORICALDATA]", $"Attaching PlotModel to PlotView... view-{GetHashCode()}; model-{PlotModel?.GetHashCode() ?? 0}");
                PlotView.Model = PlotModel;
                CurveSelectorView.Init(_plotModel);
            }
        }

        private void Loading_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While loading, the chart is disabled underneath the spinner.
            LoadingIndicator.IsVisible = PlotModel.Loading.Value;
            PlotView.IsEnabled = !LoadingIndicator.IsVisible;
        }

        private bool _portraitMode = true;
        public TrendContentView(TrendPlotModel plotModel)
        {
            Messager.LogTrace("[HISTORICALDATA]", $"Create TrendContentView / PlotView... view-{GetHashCode()}; model-{plotModel?.GetHashCode() ?? 0}");
            Margin = new Thickness(0, 1, 0, 0);
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;

            Margin = 0;
            Padding = 0;
            PlotView = new PlotView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            // The chart takes the star-sized top-left cell; the auto-sized second row and column
            // stay empty until RefreshLayout moves the panels into one of them.
            Grid.SetColumn(PlotView, 0);
            Grid.SetRow(PlotView, 0);

            LoadingIndicator = new ActivityIndicator
            {
                Color = Color.FromHex(AppHexColors.Theme40),
                BackgroundColor = Color.Transparent,
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = true
            };
            // Spanning both rows and columns centres the spinner over the whole grid.
            Grid.SetRowSpan(LoadingIndicator, 2);
            Grid.SetColumnSpan(LoadingIndicator, 2);

            CurveSelectorView = new CurveSelectorView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                IsVisible = false
            };

            ScaleView = new TrendScaleView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                IsVisible = false
            };

            TimeFrameView = new SvTimeFrameView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                IsVisible = false
            };

            CurveSelectorView.Closed += CurveSelectorView_Cancelled;

            ScaleView.Applied += ScaleView_Applied;
            ScaleView.Cancelled += ScaleView_Cancelled;

            TimeFrameView.Applied += TimeFrameView_Applied;
            TimeFrameView.Cancelled += TimeFrameView_Cancelled;

            // When a panel's size changes it is set, without animation, to its open or closed
            // state. This also covers a first opening: a panel without a size cannot be animated,
            // so it appears at margin zero once measured.
            CurveSelectorView.SizeChanged += (s, e) => RefreshView(s as ContentView, _openedPanel == 1);
            ScaleView.SizeChanged += (s, e) => RefreshView(s as ContentView, _openedPanel == 2);
            TimeFrameView.SizeChanged += (s, e) => RefreshView(s as ContentView, _openedPanel == 3);

            var grid = new Grid
            {
                Margin = 0,
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition{Height = GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition {Width = GridLength.Auto}
                },
                Children =
                {
                    PlotView,
                    CurveSelectorView,
                    ScaleView,
                    TimeFrameView,
                    LoadingIndicator
                }
            };

            Content = grid;
            // The page passes null here, so the setter returns at once and the model arrives later
            // through the property.
            PlotModel = plotModel;
            RefreshLayout(false);
            // Resizing the whole view changes the plot area, so the Y axis is recalculated.
            SizeChanged += (a, b) => { PlotModel?.RefreshAxisY(); };
        }

        private void TrendCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The chart stays hidden until the model holds at least one trend.
            PlotView.IsVisible = _plotModel != null && _plotModel.TrendCollection.Count > 0;
        }
        private void OpenLegend()
        {
            // The legend stays closed while data loads or until the curve collection has been
            // unchanged for more than ten seconds; a tap then closes any open panel instead.
            if (LoadingIndicator.IsVisible || !CurveSelectorView.CanOpen)
            {
                CurveSelectorView_Cancelled();
                return;
            }
            // A second tap on the legend button closes it; from another panel it switches to the
            // legend.
            _openedPanel = _openedPanel != 1 ? 1 : 0;
            RefreshLayout();
        }

        private void CurveSelectorView_Cancelled()
        {
            _openedPanel = 0;
            RefreshLayout();
        }

        private void ScaleView_Cancelled()
        {
            _openedPanel = 0;
            RefreshLayout();
        }

        private void ScaleView_Applied(object sender, TrendSettingsChangedArgs args)
        {
            if (_plotModel == null) return;
            // Applying new scale bounds replaces the whole Y area value, taking the mode and both
            // limits from the panel.
            _plotModel.CurrentAreaY.Value = new TrendAreaY
            {
                ModeY = args.Mode,
                MinimumValueY = args.MinimumScale,
                MaximumValueY = args.MaximumScale
            };
        }

        private void TimeFrameView_Cancelled()
        {
            _openedPanel = 0;
            RefreshLayout();
        }
        private void TimeFrameView_Applied(object sender, TimeframeChangedArgs args)
        {
            if (_plotModel == null) return;
            // A range is refused when it starts after its end or in the future; e.g. start 10:00
            // with end 09:00 shows the error and leaves the X area unchanged.
            if (args.Start > args.End || args.Start > DateTime.Now)
            {
                Messager.Error(AppResources.ExceptionInvalidDates);
                return;
            }
            _plotModel.CurrentAreaX.Value = new TrendAreaX
            {
                RunningModeX = args.Running,
                PeriodMinutes = args.PeriodMinutes,
                MinimumValueX = args.Start,
                MaximumValueX = args.End
            };
        }

        /// <summary>
        /// Runs as a toolbar action: asks for a Y scaling mode and either applies it directly or
        /// opens the scale panel prefilled.
        /// </summary>
        internal async void OpenSettings()
        {
            if (_plotModel == null) return;
            var result = await Messager.ActionSheet(AppResources.TitleScaling,
             AppResources.ButtonCancel, null, AppResources.EnumScaleYAuto,
             AppResources.EnumScaleCustom, AppResources.EnumScaleFreeMode);
            // The model may have been cleaned up while the action sheet was open, so it is checked
            // again after the await.
            if (_plotModel == null) return;
            // Cancel returns before RefreshLayout, leaving whichever panel was open as it is.
            if (result == AppResources.ButtonCancel) return;
            if (result == AppResources.EnumScaleYAuto)
            {
                _openedPanel = 0;
                _plotModel.CurrentAreaY.Value = TrendAreaY.Auto;
            }
            else if (result == AppResources.EnumScaleFreeMode)
            {
                _openedPanel = 0;
                _plotModel.CurrentAreaY.Value = TrendAreaY.Free;
            }
            else if (result == AppResources.EnumScaleCustom)
            {
                // The custom panel starts from the current fixed limits when there are some,
                // otherwise from the data's actual minimum and maximum.
                if (_plotModel.CurrentAreaY.Value.ModeY == TrendAreaY.Modes.Fixed)
                {
                    ScaleView.Min.Value = _plotModel.CurrentAreaY.Value.MinimumValueY.ToString();
                    ScaleView.Max.Value = _plotModel.CurrentAreaY.Value.MaximumValueY.ToString();
                }
                else
                {
                    var actual = _plotModel.GetActualMinMax();
                    ScaleView.Min.Value = actual.Item1.ToString();
                    ScaleView.Max.Value = actual.Item2.ToString();
                }
                _openedPanel = 2;
            }
            RefreshLayout();
        }
        internal async void OpenTime()
        {
            if (_plotModel == null) return;
            // The quick times are the options; the chosen text is then matched against the custom
            // entry or resolved by QuickTimePicker.
            var result = await Messager.ActionSheet(AppResources.TitleTimeframe, AppResources.ButtonCancel, null, QuickTimePicker.Times.ToArray());
            if (_plotModel == null) return;
            if (result == AppResources.ButtonCancel) return;
            if (result == AppResources.EnumTimeFilterCustom)
            {
                // The custom panel starts from the actual first and last times in the data.
                _openedPanel = 3;

                var actual = _plotModel.GetActualDateTimeMinMax();
                TimeFrameView.StartDateTime = actual.Item1;
                TimeFrameView.EndDateTime = actual.Item2;

            }
            else
            {
                QuickTimePicker.CalculateStartAndEnd(result, out DateTime min, out DateTime max, out bool isRunning);
                _openedPanel = 0;
                // A quick choice closes any panel and sets the X area directly; its period is the
                // span of the computed range, e.g. 08:00 to 10:00 gives 120 minutes.
                _plotModel.CurrentAreaX.Value = new TrendAreaX
                {
                    MinimumValueX = min,
                    MaximumValueX = max,
                    PeriodMinutes = (max - min).TotalMinutes,
                    RunningModeX = isRunning
                };
            }

            RefreshLayout();
        }

        /// <summary>
        /// Built anew on every read, in time, scale, legend order; each icon switches with the app
        /// theme.
        /// </summary>
        public IEnumerable<ToolbarItem> ToolbarItemsForView => new List<ToolbarItem>
        {
            AppHexColors.SetOnAppTheme(new ToolbarItem(AppResources.ButtonTime, string.Empty, OpenTime), ToolbarItem.IconImageSourceProperty, ImageSource.FromFile("ToolbarTime.png"), ImageSource.FromFile("ToolbarTime_dark.png")),
            AppHexColors.SetOnAppTheme(new ToolbarItem(AppResources.ButtonScale, string.Empty, OpenSettings), ToolbarItem.IconImageSourceProperty, ImageSource.FromFile("ToolbarScale.png"), ImageSource.FromFile("ToolbarScale_dark.png")),
            AppHexColors.SetOnAppTheme(new ToolbarItem(AppResources.ButtonLegend, string.Empty, OpenLegend), ToolbarItem.IconImageSourceProperty, ImageSource.FromFile("ToolbarFilter.png"), ImageSource.FromFile("ToolbarFilter_dark.png")),
        };

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Portrait only when taller than wide, so a square counts as landscape; e.g. 400 by
            // 800 is portrait.
            _portraitMode = height > width;
            RefreshLayout();
        }

        /// <summary>
        /// Shows or hides one panel through IsVisible, sliding it in from, or out to, the bottom in
        /// portrait or the right in landscape by means of a negative margin.
        /// </summary>
        private void RefreshView(ContentView view, bool open, bool animate = false)
        {
            if (open)
            {
                if (animate)
                {
                    // The large negative margin keeps the panel off-screen while it becomes
                    // visible, before its size is known.
                    view.Margin = _portraitMode ? new Thickness(0, 0, 0, -1000) : new Thickness(0, 0, -1000, 0);
                    view.IsVisible = true;
                    // Only a measured panel can be animated; otherwise the SizeChanged handler
                    // later shows it at margin zero.
                    if (view.Height > 0 && view.Width > 0)
                    {
                        view.Margin = _portraitMode ? new Thickness(0, 0, 0, -view.Height) : new Thickness(0, 0, -view.Width, 0);
                        // Animates the margin from minus its height or width up to zero, e.g. a
                        // panel 300 high in portrait slides from -300 to 0.
                        view.Animate("open", x => view.Margin = _portraitMode ? new Thickness(0, 0, 0, x) : new Thickness(0, 0, x, 0), _portraitMode ? -view.Height : -view.Width, 0, easing: Easing.CubicOut);
                    }
                }
                else
                {
                    view.Margin = new Thickness(0);
                    view.IsVisible = true;
                }
            }
            else
            {
                if (animate)
                {
                    // Closing slides the panel out the same way and hides it only when the
                    // animation ends, then resets the margin so a later opening starts from zero.
                    view.Animate("close", x =>
                    {
                        view.Margin = _portraitMode ? new Thickness(0, 0, 0, x) : new Thickness(0, 0, x, 0);
                    }, 0, _portraitMode ? -view.Height : -view.Width, easing: Easing.CubicOut, finished: (a, b) =>
                    {
                        view.IsVisible = false;
                        view.Margin = new Thickness(0);
                    });
                }
                else
                {
                    view.IsVisible = false;
                    view.Margin = new Thickness(0);
                }
            }
        }
        private void RefreshLayout(bool animate = true)
        {
            // Queued on the main thread, so callers such as TryClose return before the layout
            // actually changes.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!(Content is Grid grid)) return;
                // Portrait puts the panels in row 1, column 0, below the chart; landscape puts
                // them in row 0, column 1, to its right.
                int h = _portraitMode ? 1 : 0;
                int v = !_portraitMode ? 1 : 0;

                Grid.SetRow(CurveSelectorView, h);
                Grid.SetColumn(CurveSelectorView, v);

                Grid.SetRow(ScaleView, h);
                Grid.SetColumn(ScaleView, v);

                Grid.SetRow(TimeFrameView, h);
                Grid.SetColumn(TimeFrameView, v);

                // All three panels are refreshed, so the one matching _openedPanel opens and the
                // others close.
                RefreshView(CurveSelectorView, _openedPanel == 1, animate);
                RefreshView(ScaleView, _openedPanel == 2, animate);
                RefreshView(TimeFrameView, _openedPanel == 3, animate);
                // The chart's area changes with the panels, so its Y axis is recalculated.
                PlotModel?.RefreshAxisY();
            });
        }

        #region IDISPOSE

        public void Dispose()
        {
            Cleanup();
        }

        /// <summary>
        /// Detaches the chart first, then the curve selector and bindings, and finally unsubscribes
        /// and disposes the model. A repeat call finds no model and only clears the view side.
        /// </summary>
        public void Cleanup()
        {
            if (PlotView != null)
            {
                PlotView.Model = null;
            }
            CurveSelectorView?.Init(null);
            BindingContext = null;
            if (_plotModel != null)
            {
                _plotModel.TrendCollection.CollectionChanged -= TrendCollection_CollectionChanged;
                _plotModel.Loading.PropertyChanged -= Loading_PropertyChanged;
                _plotModel.Dispose();
                _plotModel = null;
            }
        }

        #endregion IDISPOSE

        #region IDISAPPEARABLE

        /// <summary>
        /// Reports whether a panel was open before closing all of them; the page uses true to
        /// consume the back button. Any exception yields false.
        /// </summary>
        public bool TryClose()
        {
            try
            {
                var opened = _openedPanel != 0;
                _openedPanel = 0;
                RefreshLayout();
                return opened;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void OnAppearing()
        { }

        public void OnDisappearing()
        { }

        #endregion IDISAPPEARABLE
    }
}
