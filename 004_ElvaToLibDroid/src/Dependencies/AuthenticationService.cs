/*
 * Stores each server as an Android account of a single account type, named "Username@Alias", with
 * the server's fields kept as account user data and its tokens kept as auth tokens keyed by token
 * type. CreateAccount(server, token) writes those fields, and GetAccounts reads them back into
 * TaldaTec objects. LogoutServer clears the refresh token and then, for each client type listed in
 * the "clients" user data, calls a remote logout and clears that client's token. Removal and
 * editing go through AccountManager.RemoveAccount, and EditAccount passes a completion callback.
 * Account changes reported by the AccountManager are forwarded as the parameterless
 * AccountsUpdated event.
 */
using Android;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Net.Shared.Helpers;
using Plugin.CurrentActivity;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.Core.RegistryService;
using ElvaTo.Lib.Droid.Dependencies.Accounts;
using ElvaTo.Lib.Droid.Helpers;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebClient;
using ElvaTo.WebServices.OAuth;
using ElvaTo.WebServices.OAuth.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class AuthenticationService : IAccounts
    {


        /// <summary>
        /// Expression-bodied, so each access resolves the AccountManager from the application
        /// context again instead of caching one instance.
        /// </summary>
        private AccountManager _accountManager => AccountManager.FromContext(Application.Context);

        public event Action AccountsUpdated;

        public AuthenticationService()
        {
            Android.Util.Log.Info("AccountManager", "AuthenticationService created!");

            // Subscribes once per service instance; the handler throws away the sender and the
            // arguments and raises AccountsUpdated with no payload.
            _accountManager.AccountsUpdated += accountManager_AccountsUpdated;
        }

        /// <summary>
        /// Builds a fresh web client on each call, bound to the given server's registry service.
        /// </summary>
        private IAuthenticationWebClient GetAuthenticationWebClient(IRegistryService registry)
        {
            return new AuthenticationWebClient(registry, new RawRestClient(new ModernHttpMessageHandlerFactory()));
        }

        /// <summary>
        /// Looks up the account-management app's package info; when the package is absent,
        /// GetPackageInfo throws NameNotFoundException, which is turned into false.
        /// </summary>
        public bool IsAccountManagementInstalled
        {
            get
            {
                try
                {
                    var packageName = "com.renrolin.accountmanager";
                    var packageManager = Application.Context.ApplicationContext.PackageManager;
                    PackageInfo? info = null;

                    // API 33 introduced the PackageInfoFlags overload of GetPackageInfo, so newer
                    // systems take that path and older ones use the int-flag overload.
                    if ((int) Build.VERSION.SdkInt >= 33)
                        info = packageManager.GetPackageInfo(packageName, PackageManager.PackageInfoFlags.Of(1));
                    else
                        info = packageManager.GetPackageInfo(packageName, PackageInfoFlags.Activities);

                    return info != null;
                }
                catch (PackageManager.NameNotFoundException e)
                {
                    return false;

                }
            }
        }

        private void accountManager_AccountsUpdated(object? sender, AccountsUpdateEventArgs e)
        {
            AccountsUpdated?.Invoke();
        }

        /// <summary>
        /// Returns false when no account matches, when any remote logout reports failure, or when
        /// anything throws, and true otherwise. With "clients" = "web|mobile", two Logout calls are
        /// made in that order; if "web" fails, the method returns at once and the "mobile" token
        /// stays stored.
        /// </summary>
        public async Task<bool> LogoutServer(TaldaTec server, CancellationToken cToken)
        {
            try
            {
                var account = AccountManagerHelpers.IdentifyAccountByServer(_accountManager, server);

                if (account == null) return false;

                // The refresh token is cleared before any network call, so a later failure still
                // leaves it removed.
                _accountManager.InvalidateAuthToken(account.Type, "refreshToken");
                _accountManager.SetAuthToken(account, "refreshToken", null);

                var additionalTokensString = _accountManager.GetUserData(account, "clients");
                // When no additional clients are recorded, clearing the refresh token is the whole
                // logout.
                if (string.IsNullOrEmpty(additionalTokensString))
                {
                    return true;
                }

                // Client token types are pipe-separated in one user-data string, e.g. "web|mobile"
                // becomes ["web", "mobile"].
                var additionalClients = additionalTokensString.Split('|').ToList();

                foreach (var client in additionalClients)
                {
                    // PeekAuthToken reads only the cached token for this client type and does not
                    // start an authenticator flow.
                    var token = _accountManager.PeekAuthToken(account, client);

                    var authenticationWebClient = GetAuthenticationWebClient(server.RegistryService);

                    var result = await authenticationWebClient.Logout(new RequestParameters(token, server.IgnoreCertificateErrors), cToken);


                    if (!result)
                    {
                        return false;
                    }
                    // A client's token is cleared only after its remote logout has succeeded.
                    _accountManager.InvalidateAuthToken(account.Type, client);
                    _accountManager.SetAuthToken(account, client, null);
                }

                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the account-management app's launch activity in a new task, through OpenIntent.
        /// </summary>
        public void OpenAccountManager()
        {
            var intentOpenArcISOffice = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage("com.renrolin.accountmanager");
            intentOpenArcISOffice.AddFlags(ActivityFlags.NewTask);
            OpenIntent(intentOpenArcISOffice);
        }

        /// <summary>
        /// Edits by removing the account and passing a callback from Edit.EditAccountOnComplete
        /// that AccountManager runs when removal completes. A missing account throws, while errors
        /// during removal are only logged.
        /// </summary>
        public void EditAccount(TaldaTec server, CancellationToken token)
        {
            var account = AccountManagerHelpers.IdentifyAccountByServer(_accountManager, server);

            if (account == null)
            {
                throw new Exception(AppResources.ExceptionNoAccountAvailable);
            }

            try
            {
                OnTokenAcquired callback = new OnTokenAcquired(Edit.EditAccountOnComplete(server, _accountManager));
                RemoveServerWithCallback(server, callback);
            }
            catch (Exception e)
            {
                Messager.LogError("[ACCOUNTS]", e);
            }
        }

        /// <summary>
        /// Looks the account up again from the server. AccountManager invokes the given callback
        /// once the asynchronous removal finishes.
        /// </summary>
        private void RemoveServerWithCallback(TaldaTec server, IAccountManagerCallback callback)
        {
            var account = AccountManagerHelpers.IdentifyAccountByServer(_accountManager, server);

            try
            {
                if ((int) Build.VERSION.SdkInt >= 22)
                {
                    _accountManager.RemoveAccount(account, (Activity) null, callback, (Handler) null);
                }
                else
                {
                    _accountManager.RemoveAccount(account, (Activity) null, callback, (Handler) null);
                }
            }
            catch (Exception e)
            {
                Messager.LogError("[ACCOUNTS]", e);
            }
        }

        public void RemoveAccount(TaldaTec server, CancellationToken token)
        {
            RemoveServer(server);
        }

        /// <summary>
        /// Matches the account by the same "Username@Alias" name that CreateAccount uses. True
        /// means only that the asynchronous removal request was issued without throwing, not that
        /// it has finished.
        /// </summary>
        public bool RemoveServer(TaldaTec server)
        {
            var account = _accountManager.GetAccountsByType("com.renrolinaccountmanager").FirstOrDefault(x => x.Name.Equals(($"{server.Username}@{server.Alias}")));

            try
            {
                if ((int)Build.VERSION.SdkInt >= 22)
                {
                    _accountManager.RemoveAccount(account, (Activity)null, (IAccountManagerCallback)null, (Handler)null);
                }
                else
                {
                    _accountManager.RemoveAccount(account, (Activity)null, (IAccountManagerCallback)null, (Handler)null);
                }

                return true;
            }
            catch (Exception e)
            {
                Messager.LogError("[ACCOUNTS]", e);
                return false;
            }

        }

        /// <summary>
        /// Opens CreateAccountActivity with the app's client id and private key as extras, under
        /// request code 1665, and waits until the result handling completes tcs. Failures are
        /// logged and not rethrown.
        /// </summary>
        public async Task CreateAccount()
        {
            try
            {
                var tcs = new TaskCompletionSource<bool>();
                var intent = new Intent(Application.Context, typeof(CreateAccountActivity))
                            .PutExtra("clientId", AppConfiguration.Config.ClientID)
                            .PutExtra("clientPrivateKey", AppConfiguration.Config.ClientPrivateKey);

                AccountManagerHelpers.OpenIntentWithResult(intent, Create.ActivityResultCreateAccount(tcs), tcs, 1665);

                await tcs.Task;
            }
            catch (Exception e)
            {
                Messager.LogError("[ACCOUNTS]", e);
            }
        }

        /// <summary>
        /// Starts the intent only when the current activity is an SvAppCombatActivity; with any
        /// other current activity nothing happens.
        /// </summary>
        private void OpenIntent(Intent intent)
        {
            var context = CrossCurrentActivity.Current.Activity;

            if (context is SvAppCombatActivity activity)
            {
                activity.StartActivity(intent);
            }
        }

        /// <summary>
        /// Adds the account with an empty password and then writes each server field as user data.
        /// When AddAccountExplicitly returns false, a toast is shown and execution still continues
        /// to the user-data writes. Exceptions are logged and rethrown.
        /// </summary>
        public void CreateAccount(TaldaTec server, CancellationToken token)
        {
            try
            {
                var taldaTec = new Account($"{server.Username}@{server.Alias}", "com.renrolinaccountmanager");

                if (!_accountManager.AddAccountExplicitly(taldaTec, "", new Bundle()))
                {
                    Toast.MakeText(Application.Context, "Account creation failed.", ToastLength.Long).Show();
                }

                _accountManager.SetUserData(taldaTec, "host", server.Host);
                _accountManager.SetUserData(taldaTec, "alias", server.Alias);
                _accountManager.SetUserData(taldaTec, "username", server.Username);
                _accountManager.SetUserData(taldaTec, "endPoint", server.Hostname);
                _accountManager.SetUserData(taldaTec, "serverId", server.Id);

                // Stored as bool.ToString(), i.e. "True" or "False", which bool.TryParse in
                // GetAccounts reads back.
                _accountManager.SetUserData(taldaTec, "ignoreCertificateErrors", server.IgnoreCertificateErrors.ToString());
                _accountManager.SetUserData(taldaTec, "port", server.Port);
            }
            catch (Exception e)
            {
                Messager.LogError("[AuthenticationService]", "Create: " + e.Message);
                throw;
            }
        }



        /// <summary>
        /// Runs synchronously and returns GetAccounts' list directly.
        /// </summary>
        public IList<TaldaTec> GetServersAsync(string clientId, CancellationToken token)
        {
            return GetAccounts(clientId);
        }

        /// <summary>
        /// Builds one TaldaTec per account of the type, from user data plus the cached refresh
        /// token. Accounts are not filtered, so an account with missing keys yields null fields.
        /// </summary>
        public IList<TaldaTec> GetAccounts(string clientId)
        {
            var accounts = _accountManager.GetAccountsByType("com.renrolinaccountmanager").ToList();

            var serverList = new List<TaldaTec>();
            foreach (var account in accounts)
            {
                var taldaTec = new TaldaTec
                {
                    Host = _accountManager.GetUserData(account, "host"),
                    Alias = _accountManager.GetUserData(account, "alias"),
                    RefreshToken = _accountManager.PeekAuthToken(account, "refreshToken"),
                    Username = _accountManager.GetUserData(account, "username"),
                    Id = _accountManager.GetUserData(account, "serverId"),
                    Port = _accountManager.GetUserData(account, "port"),
                };

                // A missing or unparsable value leaves the out variable false; for example, null
                // gives false.
                bool.TryParse(_accountManager.GetUserData(account, "ignoreCertificateErrors"), out var ignoreCertificateErrors);

                taldaTec.IgnoreCertificateErrors = ignoreCertificateErrors;

                Android.Util.Log.Debug("AccountManager", "Added new Server: " + taldaTec.Hostname + "with Token Information.");
                // Each read writes endPoint back from the Hostname computed for the fields just
                // loaded, keeping the stored endpoint in step with them.
                _accountManager.SetUserData(account, "endPoint", taldaTec.Hostname);
                serverList.Add(taldaTec);

            }
            return serverList;
        }
    }
}
