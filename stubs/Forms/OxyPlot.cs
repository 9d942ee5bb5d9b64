// Stand-in for OxyPlot.Xamarin.Forms (not served by NuGet), over the real OxyPlot.Core: called members only.
using System;
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    /// <summary>
    /// A Forms view that holds an OxyPlot model, attaches itself to each new model and brings that
    /// model up to date when the model is set or invalidated, while every drawing, tracker, zoom
    /// and clipboard member is left empty.
    /// </summary>
    public class PlotView : View, IPlotView
    {
        public static readonly BindableProperty ModelProperty = BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView), null,
            propertyChanged: (b, o, n) =>
            {
                ((IPlotModel)o)?.AttachPlotView(null);
                ((IPlotModel)n)?.AttachPlotView((PlotView)b);
                ((PlotView)b).InvalidatePlot(true);
            });

        public PlotModel Model { get => (PlotModel)GetValue(ModelProperty); set => SetValue(ModelProperty, value); }

        // Nothing draws here, so invalidating only brings the model up to date.
        public void InvalidatePlot(bool updateData = true)
        {
            var m = Model;
            if (m != null)
                lock (m.SyncRoot)
                    ((IPlotModel)m).Update(updateData);
        }

        PlotModel IPlotView.ActualModel => Model;
        Model IView.ActualModel => Model;
        IController IView.ActualController => null;
        OxyRect IView.ClientArea => new OxyRect(0, 0, Math.Max(0, Width), Math.Max(0, Height));
        void IView.SetCursorType(CursorType cursorType) { }
        void IView.HideZoomRectangle() { }
        void IView.ShowZoomRectangle(OxyRect rectangle) { }
        void IPlotView.HideTracker() { }
        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult) { }
        void IPlotView.SetClipboardText(string text) { }
    }
}

namespace OxyPlot.Xamarin.Forms
{
    public static class ExtensionMethods
    {
        public static OxyColor ToOxyColor(this global::Xamarin.Forms.Color color) =>
            OxyColor.FromArgb((byte)(color.A * 255), (byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255));
    }
}
