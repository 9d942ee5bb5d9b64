/*
 * Loads this cell's layout from its XAML and adds no behavior.
 */
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
    public partial class ListViewPreviewCell : ViewCell
    {
        public ListViewPreviewCell()
        {
            InitializeComponent();
        }
    }
}
