/*
 * Shows a divider component as a label, styled from an application resource chosen by the
 * component's Style value and aligned by its Align value.
 */
using ElvaTo.Messaging.Views.UI.Components.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DividerComponentView : ComponentViewBase
    {
        protected DividerComponent Context
        {
            get { return this.BindingContext as DividerComponent; }
        }

        public DividerComponentView()
        {
            InitializeComponent();
        }

        protected override void InitComponent()
        {
            // The Style value's string form is the resource key; a missing key or a non-Style
            // resource leaves the label's style unchanged.
            var key = Context.Style.ToString();
            object value;
            if (Application.Current.Resources.TryGetValue(key, out value))
            {
                var sty = value as Style;
                if(sty != null)
                    label.Style = sty;
            }

            // Center maps to Center, Right to End, and any other Align value to Start.
            label.HorizontalTextAlignment = Context.Align == TextAlign.Center ? Xamarin.Forms.TextAlignment.Center : Context.Align == TextAlign.Right ? Xamarin.Forms.TextAlignment.End : Xamarin.Forms.TextAlignment.Start;
            // The label's own placement follows the same mapping as its text.
            label.HorizontalOptions = Context.Align == TextAlign.Center ? LayoutOptions.Center : Context.Align == TextAlign.Right ? LayoutOptions.End : LayoutOptions.Start;
        }
    }
}
