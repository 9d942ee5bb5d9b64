/*
 * Code-behind for a XAML content view: it loads its markup, and its Dispose does nothing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.CustomControls.Cells
{
	public partial class ListViewCellSelectionArea : ContentView, System.IDisposable
	{
		public ListViewCellSelectionArea ()
		{
			InitializeComponent ();
		}

    public void Dispose()
    {
    }
  }
}
