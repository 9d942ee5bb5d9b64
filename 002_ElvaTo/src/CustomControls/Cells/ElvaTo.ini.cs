/*
 * Builds a read-only list row with a label on the left and a 20x20 image on the right, where the
 * image's embedded source is the check resource for true and the close resource for false.
 */
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
    public class KeyBoolCell : ViewCell
    {
        /// <summary>
        /// The value is read once here and nothing is bound, so showing a different state needs a
        /// new cell.
        /// </summary>
        public KeyBoolCell(string key, bool value)
        {
            View = new StackLayout
            {
                Padding = new Thickness(15, 10),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    new Label {
                        Text = key,
                        TextColor = Color.FromHex("FF7F3300"),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                    },
                    new DrabeLia
                    {
                        WidthRequest = 20,
                        HeightRequest = 20,
                        EmbeddedSource = value ? "ElvaTo.Resources.check.png" : "ElvaTo.Resources.close.png",
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                    },
                }
            };
        }
    }
}
