/*
 * Code-behind for a text view that builds its XAML label, then styles and aligns it from the
 * TextComponent set as its binding context.
 */
using ElvaTo.Messaging.Views.UI.Components.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextComponentView : ComponentViewBase
    {
        protected TextComponent Context => this.BindingContext as TextComponent;

        protected override void InitComponent()
        {
            var styleKey = Context.Style.ToString();
            object val;
            // The Style value's name is used as an application resource key; a missing key or a
            // resource that isn't a Style leaves the label's current style in place.
            if (Application.Current.Resources.TryGetValue(styleKey, out val))
            {
                var style = val as Style;
                if (style != null)
                {
                    this.label.Style = style;
                }
            }
            // Center maps to Center, Right maps to End, and any other value maps to Start.
            this.label.HorizontalTextAlignment = Context.Align == TextAlign.Center ? Xamarin.Forms.TextAlignment.Center : (Context.Align == TextAlign.Right ? Xamarin.Forms.TextAlignment.End : Xamarin.Forms.TextAlignment.Start);

        }

        public TextComponentView()
        {
            this.InitializeComponent();
        }
    }
}
