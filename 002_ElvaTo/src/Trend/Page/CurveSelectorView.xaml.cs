/*
 * Hosts the curve list of a trend panel: it binds to a TrendPlotModel, lets a tapped row flip that
 * curve's Visible flag, and raises Closed when the outer frame is tapped. A stopwatch started by
 * Init and restarted on each change of the model's TrendCollection lets CanOpen report whether the
 * collection has been unchanged for more than ten seconds.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Lists;
using ElvaTo.Helpers;
using ElvaTo.Trend.Models;
using Xamarin.Forms;

namespace ElvaTo.Trend.Page
{
    public partial class CurveSelectorView : ContentView
    {
        public event Action Closed;

        public bool CanOpen => _loadingTimer.IsRunning && _loadingTimer.ElapsedMilliseconds > 10000;

        private Stopwatch _loadingTimer = new Stopwatch();
        public CurveSelectorView()
        {
            InitializeComponent();

            TouchSupportFrameCurve.Tapped += (sender, args) => Closed?.Invoke();
        }
        
        public void Init(TrendPlotModel model)
        {
            if (BindingContext is TrendPlotModel oldModel)
                oldModel.TrendCollection.CollectionChanged -= TrendCollection_CollectionChanged;

            BindingContext = model;

            if (model != null)
                model.TrendCollection.CollectionChanged += TrendCollection_CollectionChanged;

            // Start on a stopwatch that is already running keeps its elapsed time, so a repeated
            // Init does not reset the wait; only a collection change does.
            _loadingTimer.Start();
        }


        private void TrendCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _loadingTimer.Restart();
        }

        private void Cell_OnTapped(object sender, System.EventArgs e)
        {
            var cell = sender as ViewCell;
            var model = cell?.BindingContext as CurveViewModel;
            if (model == null) return;
            model.Visible.Value = !model.Visible.Value;
        }
    }
}
