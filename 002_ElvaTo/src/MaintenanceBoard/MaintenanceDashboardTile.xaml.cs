/*
 * Shows a dashboard tile whose description and image come from the view model passed to the
 * constructor, which becomes the binding context. Tapping the tile runs the caller's action
 * through the view model's Tapped command.
 */
using ElvaTo.Helpers.Gestures;
using ElvaTo.CustomControls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Net.Shared.Property;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ElvaTo.MaintenanceBoard
{
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class MaintenanceDashboardTile : ContentView
	{
		public MaintenanceDashboardTile( MaintenanceDashboardTileViewModel viewModel )
		{
			InitializeComponent();

			// Bindings declared in the XAML resolve against this view model.
			BindingContext = viewModel;
		}
	}

	public class MaintenanceDashboardTileViewModel
	{
		public ICommand Tapped { get; set; }
		public ValueProperty< string > Description { get; set; }
		public ValueProperty< string > ImagePath { get; set; }

		public Task< bool > Execute { get; set; }

		public MaintenanceDashboardTileViewModel( string description, string imagePath, Action execute )
		{
			Description = new ValueProperty< string >( description );
			ImagePath = new ValueProperty< string >( imagePath );
			// A null execute action makes tapping a no-op instead of throwing.
			Tapped = new Net.Shared.Property.Command( () => { execute?.Invoke(); });
		}
	}
}
