/*
 * Code-behind for a compiled-XAML alarm list cell; whenever the cell's binding context changes, it
 * asks ListViewCellActionArea to redo its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using ElvaTo.Alarming.List.ViewModel;

namespace ElvaTo.Alarming.List.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AlarmListCell : ViewCell
	{
		public AlarmListCell()
		{
			InitializeComponent();
		}

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ListViewCellActionArea.ChangeLayout();
        }
    }
}
