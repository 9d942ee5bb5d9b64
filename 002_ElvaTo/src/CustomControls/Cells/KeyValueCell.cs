/*
 * Builds a fixed two-line list row with a small grey caption above a larger black value, both set
 * once from the constructor arguments and not bound afterwards.
 */
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
    public class KeyValueCell : ViewCell
    {
        public KeyValueCell(string key, string value)
        {
            // The height request of 50 includes 10 units of top and 10 of bottom padding, which
            // leaves 30 units for both labels.
            this.View = new StackLayout
            {
                Padding = new Thickness(15, 10),
                Orientation = StackOrientation.Vertical,
                HeightRequest = 50,
                Children = {
                    new Label {
                        Text = key,
                        FontSize = 10,
						TextColor = Color.FromHex("#7a7a7a"),
						HorizontalOptions = LayoutOptions.StartAndExpand,
						VerticalOptions = LayoutOptions.StartAndExpand
                    },
                    new Label {
                        Text = value,
                        FontSize = 12,
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand
                    }
                }
            };
        }
    }
}
