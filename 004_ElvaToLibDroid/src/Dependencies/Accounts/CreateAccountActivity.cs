/*
 * Runs an interactive server login and stores the result as an Android system account. On creation
 * it pushes a Xamarin.Forms `ServerLoginPage` modally and then finishes. When the running package
 * is the settings application, it first starts that package's launcher activity. When the page
 * closes with a positive result, its server is added as an account, and the server's fields are
 * written as user data under keys from `AuthenticationConstants`. `LoginActionOnComplete` builds a
 * callback, which `OnTokenAcquired` wraps for `AccountManager`, that reads the returned bundle and
 * fills a server's expiry and refresh token from the stored account.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Accounts;
using Android.App;
using ElvaTo.Accounts;
using ElvaTo.Models;
using Xamarin.Forms;
using Android.Content;
using Android.OS;
using Android.Widget;
using ElvaTo.Accounts.EditAccount;
using Android.Util;

namespace ElvaTo.Lib.Droid.Dependencies.Accounts
{
	[Activity(Label = "Add Account", Icon = "@drawable/icon", Theme = "@style/SvTheme", LaunchMode = Android.Content.PM.LaunchMode.SingleTask, Exported = true)]
	public class CreateAccountActivity : Activity
	{
		// The account being created
		private Account _account;

		// The system account manager
		private AccountManager _accountManager;

		protected override async void OnCreate(Bundle bundle)
		{
			Log.Debug("AccountManager", "CreateAccountActivity Called");
			base.OnCreate(bundle);
            // Any package other than the settings application handles the login alone, without
            // starting another app.
            if (ApplicationContext.PackageName != AuthenticationConstants.SettingsApplication) //If arena isn't installed treat this as the main app and handle login from here
            {
				await PushPage(Intent.GetStringExtra(AuthenticationConstants.ClientId), Intent.GetStringExtra(AuthenticationConstants.ClientPrivateKey));
                Finish();
				return;
            }

			//If arena accountmanager is installed we need to fire up the accountmanager on this process
            //still send an intent to arena app so the addaccount button flow returns the expected intent that arena can expect
			var settingsIntent = ApplicationContext.PackageManager.GetLaunchIntentForPackage(AuthenticationConstants.SettingsApplication);
			settingsIntent.SetAction(Intent.ActionMain);
			settingsIntent.AddCategory(Intent.CategoryLauncher);
			settingsIntent.AddFlags(ActivityFlags.NewTask);
			// The settings app is started before the login page is pushed, so both flows end in
			// the same `PushPage` call.
			StartActivity(settingsIntent);
			await PushPage(Intent.GetStringExtra(AuthenticationConstants.ClientId), Intent.GetStringExtra(AuthenticationConstants.ClientPrivateKey));
			Finish();
		}


		public async Task PushPage(string clientId, string clientPrivateKey)
        {
			try
			{
				Log.Debug("AccountManager", "CreateAccountActivity - PushPage Called");
				var editPage = new ServerLoginPage(null) { };

				// The handler only stores anything when `result` is true; a false result leaves no
				// account behind.
				editPage.Closing += (s, result) =>
				{
					try
					{
						if (!result)
							return;

						// A missing view model or server also ends the handler without creating an
						// account.
						var server = editPage?.ViewModel?.Server;
						if (server == null)
							return;

						// These two fields are shared with the callback from
						// `LoginActionOnComplete`, which reads them later.
						_accountManager = AccountManager.Get(ApplicationContext);

						// The account name joins username and alias, e.g. username "user" with
						// alias "main" gives "user@main".
						_account = new Account($"{server.Username}@{server.Alias}", AuthenticationConstants.AccountType);

						// `AddAccountExplicitly` returns false when the account cannot be added,
						// for example when one with the same name and type already exists; the
						// user data below is then not written.
						if (!_accountManager.AddAccountExplicitly(_account, "", new Bundle()))
						{
							Toast.MakeText(ApplicationContext, "Account creation failed.", ToastLength.Short)?.Show();
							return;
						}
						// Hostname is stored twice, as the host and as the auth endpoint. User
						// data holds only strings, hence the `ToString` on the certificate flag.
						_accountManager.SetUserData(_account, AuthenticationConstants.Host, server.Hostname);
						_accountManager.SetUserData(_account, AuthenticationConstants.Alias, server.Alias);
						_accountManager.SetUserData(_account, AuthenticationConstants.UserName, server.Username);
						_accountManager.SetUserData(_account, AuthenticationConstants.AuthEndPoint, server.Hostname);
						_accountManager.SetUserData(_account, AuthenticationConstants.ServerId, server.Id);
						_accountManager.SetUserData(_account, AuthenticationConstants.IgnoreCertificateErrors, server.IgnoreCertificateErrors.ToString());

					}
					catch (Exception ex)
					{
						// Errors are shown as a toast and not rethrown, so they never escape the
						// page's event.
						Toast.MakeText(this, ex.Message, ToastLength.Long)?.Show();
					}
				};

				Log.Debug("AccountManager", "CreateAccountActivity - Pushing Modal Called");
				// This needs a running Forms application with a main page; any failure here lands
				// in the catch below and is only logged.
				await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(editPage);
			}
			catch (Exception ex)
			{
				Log.Debug("AccountManager", ex.Message + " " + ex.InnerException?.Message);
			}
		}

        /// <summary>
        /// The returned delegate relies on `_accountManager` and `_account` having been set by the
        /// login page's closing handler.
        /// </summary>
        public Action<IAccountManagerFuture> LoginActionOnComplete(TaldaTec server, string clientId)
        {
			return async (future) =>
			{
				try
				{
					Log.Debug("AccountManager", "ConfirmCredentials completed {0} at {1}", future.Result, DateTime.Now);
					// `future.Result` is typed as object; a null or non-`Bundle` result falls into
					// the generic error toast.
					var bundle = future.Result as Bundle;
					if (bundle == null)
					{
						Toast.MakeText(this, "Unexpected authentication error", ToastLength.Short)?.Show();
					}
					else if (bundle.ContainsKey(AccountManager.KeyErrorMessage))
					{
						var errorMessage = bundle.GetString(AccountManager.KeyErrorMessage);
						Log.Debug("AccountManager", "ConfirmCredentials cBundle contains error {0}", errorMessage);
						Toast.MakeText(this, errorMessage, ToastLength.Long)?.Show();
					}
					else if (bundle.ContainsKey(AccountManager.KeyAccountName))
					{
						// Expiry is counted in minutes from now. A stored "expiration" of "30"
						// gives now plus 30 minutes; a missing or unparsable value keeps the
						// default of 60.
						int expiration = 60;
						if (Int32.TryParse(_accountManager.GetUserData(_account, "expiration"), out int parsedExpiration))
							expiration = parsedExpiration;
						server.Expiration = DateTime.Now.AddMinutes(expiration);
						// `PeekAuthToken` returns only an already cached token and does not prompt
						// the user or request a new one.
						server.RefreshToken = _accountManager.PeekAuthToken(_account, AuthenticationConstants.RefreshToken);

						// Two modal pages are popped in sequence before the activity finishes.
						await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
						await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();

						Log.Debug("AccountManager", "ConfirmCredentials success: {0}", clientId);
						Finish();
					}
					Log.Debug("AccountManager", "ConfirmCredentials callback finished");
				}
				catch (Exception ex)
				{
					Toast.MakeText(this, ex.Message, ToastLength.Short)?.Show();
					return;
				}
			};
		}
    }

	/// <summary>
	/// Adapts a managed delegate to the Java `IAccountManagerCallback` interface; each `Run`
	/// forwards the future, and a null delegate makes `Run` do nothing.
	/// </summary>
	public class OnTokenAcquired : Java.Lang.Object, IAccountManagerCallback
	{
		private readonly Action<IAccountManagerFuture> onComplete;
		public OnTokenAcquired(Action<IAccountManagerFuture> onComplete)
		{
			this.onComplete = onComplete;
		}

		public void Run(IAccountManagerFuture future)
		{
			onComplete?.Invoke(future);
		}
	}

    /// <summary>
    /// Holds the account type, user-data and intent-extra keys, and the settings package name,
    /// shared by the code above.
    /// </summary>
    public static class AuthenticationConstants
	{
		public const string AccountType = "com.renrolinaccountmanager";
		public const string UserName = "username";
		public const string Alias = "alias";
		public const string Host = "host";
		public const string Password = "password";
		public const string RefreshToken = "refreshToken";
		public const string ClientId = "clientId";
		public const string ClientSecret = "clientSecret";
		public const string ClientPublicKey = "clientPublicKey";
		public const string ClientPrivateKey = "clientPrivateKey";
		public const string AuthEndPoint = "endPoint";
		public const string Expiration = "expiration";
		public const string SvLanguage = "svLanguage";
		public const string UseRefreshToken = "useRefreshToken";
		public const string TokenClientsList = "clients";
		public const string ServerId = "serverId";
		public const string IgnoreCertificateErrors = "ignoreCertificateErrors";
		public const string Port = "port";

		public const string SettingsApplication = "com.renrolin.accountmanager";
	}

}
