/*
 * Code-behind for BrowserTileView4x4, a BrowserTileViewBase subclass whose XAML markup is compiled
 * ahead of time.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Garlatia.ActionTiles.SymbolTileViews;

namespace ElvaTo.Garlatia.ActionTiles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BrowserTileView4x4 : BrowserTileViewBase
	{
		public BrowserTileView4x4()
		{
			// Builds the controls declared in the paired XAML; without this call the view shows
			// nothing.
			InitializeComponent();
		}
	}
}
