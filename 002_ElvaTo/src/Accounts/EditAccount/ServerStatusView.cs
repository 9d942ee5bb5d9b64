/*
 * Shows the edited server's status. OnAppearing subscribes to theme changes and status updates and
 * starts a status refresh. OnDisappearing removes both handlers and cleans up the panel, so the
 * two calls must be paired.
 */
using ElvaTo.Helpers;
using ElvaTo.Resources;
using Net.Shared.Helpers;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Accounts.EditAccount
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServerStatusView : ContentView, ElvaTo.Interfaces.IDisappearable
	{
		/// <summary>
		/// Null when the binding context is not a ServerEditViewModel, so each use checks for it.
		/// </summary>
		ServerEditViewModel ViewModel => BindingContext as ServerEditViewModel;

		public ServerStatusView()
		{
			InitializeComponent();
		}

		public void OnAppearing()
		{
			AppHexColors.ThemeChanged += AppHexColors_ThemeChanged;

			if (ViewModel != null)
			{
				ViewModel.ServerStatus.PropertyChanged += ServerStatus_PropertyChanged;
				ViewModel.UpdateStatus().SilentRun();
			}
		}

		public void OnDisappearing()
		{
			AppHexColors.ThemeChanged -= AppHexColors_ThemeChanged;

			if(ViewModel != null)
				ViewModel.ServerStatus.PropertyChanged -= ServerStatus_PropertyChanged;

			this.StatusPanel.Cleanup();
		}

		void ServerStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (StatusPanel is null) return;

			// Rebinds the panel to the latest status value on any property change.
			StatusPanel.BindingContext = ViewModel?.ServerStatus.Value;
		}

		void AppHexColors_ThemeChanged(object sender, EventArgs e)
		{
			LogoutLabel.TextColor = Color.FromHex(AppHexColors.Theme30);
		}

	}
}
