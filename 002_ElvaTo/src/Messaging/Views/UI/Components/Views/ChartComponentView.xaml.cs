/*
 * Chart view that takes a ChartComponent from BindingContext, sets the chart area height from
 * component size and device idiom, and then loads the chart image into chartView.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Messaging.Views.UI.Components.Models;
using ZXing.Aztec.Internal;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartComponentView : ComponentViewBase
    {
        /// <summary>
        /// The fully qualified name picks the models ChartComponent; the as-cast gives null on a
        /// different binding type.
        /// </summary>
        protected new ElvaTo.Messaging.Views.UI.Components.Models.ChartComponent Context => BindingContext as ElvaTo.Messaging.Views.UI.Components.Models.ChartComponent;
     
        public ChartComponentView()
        {
           InitializeComponent();
        }

        protected override async Task InitComponentAsync()
        {
            // Size specific layout
            if (Context.Size == ComponentSizes.Compact)
            {
                // Compact charts get 80 on phones and 96 on other idioms, and drop the title to
                // fit.
                view.HeightRequest = Device.Idiom == TargetIdiom.Phone ? 80.0 : 96.0;
                titleLabel.IsVisible = false;
            }
            else
                view.HeightRequest = Device.Idiom == TargetIdiom.Phone ? 160 : 196;
                     
            // The image loads only after the height is set.
            await Context.LoadImage(chartView, Context.Chart);
         
        }
    }
}
