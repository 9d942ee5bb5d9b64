using System.Threading.Tasks;
using ElvaTo.Messaging.Views.UI.Components.Models;
using OxyPlot.Xamarin.Forms;
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    /// <summary>
    /// Shows the chart model of an XY chart component; the component fills it from history.
    /// </summary>
    public class XYChartComponentView : ComponentViewBase
    {
        readonly PlotView plotView = new PlotView { HeightRequest = 240, Margin = new Thickness(10) };

        protected XYChartComponent Context => BindingContext as XYChartComponent;

        public XYChartComponentView()
        {
            Content = plotView;
        }

        protected override async Task InitComponentAsync()
        {
            plotView.Model = await Context.GetModel();
        }
    }
}
