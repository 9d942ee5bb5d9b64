using ElvaTo.CustomControls.Cells;
using System.CodeDom.Compiler;
using Xamarin.Forms;

namespace ElvaTo.WatchList.View
{
	public partial class WatchListCell : ViewCell
	{
		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private ViewCell ViewCell;

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private Grid Grid;

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private ListViewCellSelectionArea CellSelectionArea;

		public WatchListCell()
		{
			InitializeComponent();
		}

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent()
		{
			Xamarin.Forms.Xaml.Extensions.LoadFromXaml<WatchListCell>(this, typeof(WatchListCell));
			ViewCell = NameScopeExtensions.FindByName<ViewCell>(this, "ViewCell");
			Grid = NameScopeExtensions.FindByName<Grid>(this, "Grid");
			CellSelectionArea = NameScopeExtensions.FindByName<ListViewCellSelectionArea>(this, "CellSelectionArea");
		}
	}
}
