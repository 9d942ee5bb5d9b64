/*
 * Binds a list cell to an account and offers logout, remove and tap-to-edit actions. LogoutCommand
 * is enabled only while the bound account has a non-empty refresh token. RemoveCommand checks the
 * add-accounts restriction, asks the user to confirm, logs out and then removes the account,
 * showing any failure as a toast. Tapping opens a login page for the account, and a flag blocks
 * further taps until that navigation finishes.
 */
using ElvaTo.CustomControls;
using ElvaTo.Models;
using ElvaTo.Resources;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Accounts.Accounts
{
	/// <summary>
	/// This is the view for a single server.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServerCell : CustomControls.Cells.ContextActionsCell
	{
		/// <summary>
		/// Null when the binding context is not a TaldaTec, which is why callers use
		/// null-conditional access.
		/// </summary>
		private TaldaTec Account => BindingContext as TaldaTec;
		public Command LogoutCommand { get; private set; }
		public Command RemoveCommand { get; private set; }

		public ServerCell()
		{
			this.LogoutCommand = new Command(_ => Logout(), _ => { return !string.IsNullOrEmpty(Account?.RefreshToken); });
			this.RemoveCommand = new Command(async _ => {
				try
				{
					// Get the account that owns this cell.
					if (!(BindingContext is TaldaTec account))
					{
						return;
					}

					// Make sure the user is allowed to add/modify/remove accounts.
					if (!Core.AppConfiguration.Restrictions.CanAddAccounts)
					{
						// Thrown rather than returned so the catch below reports it to the user as
						// a toast.
						throw new Exception(AppResources.ExceptionNoAccessMdm);
					}

					// Double check that the account should be removed.
					if (!await Net.Shared.Helpers.Messager.Question(AppResources.QuestionRemoveAccount, account.Username, account.Alias))
					{
						return;
					}

					// Logout if needed.
					Logout();

					account.Remove();
				}
				catch (Exception ex)
				{
					Net.Shared.Helpers.Messager.Toast(AppResources.ExceptionCannotRemoveAccount, ex.Message);
				}
			});
			InitializeComponent();
		}

		/// <summary>
		/// Does nothing when no account or authenticator is bound.
		/// </summary>
		private async void Logout()
		{
			if (Account?.Authenticator == null)
			{
				return;
			}
			await Account.Authenticator.Logout();
		}

		/// <summary>
		/// Cleared before navigating and restored in finally, so a missing account or a failed push
		/// still re-enables tapping.
		/// </summary>
		bool _canTap = true;
		private async void ServerCell_Clicked(object sender, EventArgs e)
		{
			if (!_canTap) return;
			try
			{
				_canTap = false;
				if (!(BindingContext is TaldaTec account))
				{
					return;
				}
				var page = new ElvaTo.Accounts.EditAccount.ServerLoginPage(account);
				await Core.Misc.FindNavigation(this).PushAsync(page);
			}
			finally
			{
				_canTap = true;
			}
		}
	}
}
