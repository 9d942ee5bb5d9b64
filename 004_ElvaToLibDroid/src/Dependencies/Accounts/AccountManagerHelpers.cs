/*
 * Drives an app sign-on against the Android AccountManager and turns its Java-side failures into
 * BrareTec exceptions. HandleSignOn finds the account named "username@alias" and clears its cached
 * access token. It then either asks AccountManager for a token with the stored refresh token, or
 * shows a login page that confirms the password. The outcome is delivered through a
 * TaskCompletionSource that the Login callbacks complete. OpenIntentWithResult links activity
 * results back to those callbacks using request codes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Java.Lang;
using Java.Util.Concurrent;
using Net.Shared.Property;
using ElvaTo.Accounts;
using ElvaTo.Authentication;
using ElvaTo.Authentication.Dependencies;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Exceptions;
using ElvaTo.Lib.Droid.Helpers;
using ElvaTo.Models;
using ElvaTo.WebServices.OAuth;
using ElvaTo.WebServices.OAuth.Models;
using Xamarin.Forms;
using Application = Android.App.Application;
using Exception = System.Exception;
using Constants = ElvaTo.Lib.Droid.Dependencies.Accounts.AuthenticationConstants;

namespace ElvaTo.Lib.Droid.Dependencies.Accounts
{
    public static class AccountManagerHelpers
    {
        /// <summary>
        /// Awaits the task and rethrows every failure as BrareTec. The new exception carries the
        /// caught exception's message and its inner exception, not the caught exception itself, so
        /// the caught exception's own stack appears only in the log line.
        /// </summary>
        public static async Task RunTask ( Task t )
        {
            try
            {
                await t;
            }
            catch ( NetworkErrorException e )
            {
                Android.Util.Log.Debug("AccountManager", "NetworkErrorException: " + e.Message + " Stack: " + e.StackTrace);

                throw new BrareTec(e.Message, e.InnerException);
            }
            catch ( AuthenticatorException e )
            {
                Android.Util.Log.Debug("AccountManager", "AuthenticatorException: " + e.Message + " Stack: " + e.StackTrace);

                throw new BrareTec(e.Message, e.InnerException);
            }
            catch ( Android.Accounts.OperationCanceledException e )
            {
                Android.Util.Log.Debug("AccountManager", "OperationCanceledException: " + e.Message + " Stack: " + e.StackTrace);

                throw new BrareTec(e.Message, e.InnerException);
            }
            catch ( Java.IO.IOException e )
            {
                Android.Util.Log.Debug("AccountManager", "IOException: " + e.Message + " Stack: " + e.StackTrace);

                throw new BrareTec(e.Message, e.InnerException);

            }
            catch ( TaskCanceledException e )
            {
                Android.Util.Log.Debug("AccountManager", "TaskCanceledException: " + e.Message + " Stack: " + e.StackTrace);

                throw new BrareTec(e.Message, e.InnerException);
            }
            catch ( IllegalArgumentException e )
            {
                Android.Util.Log.Debug("AccountManager", "IllegalArgumentException: " + e.Message + " Stack: " + e.StackTrace);

                throw new BrareTec(e.Message, e.InnerException);
            }
            catch ( Exception e )
            {
                Android.Util.Log.Debug("AccountManager", "Exception: " + e.Message + " Stack: " + e.StackTrace);

                throw new BrareTec(e.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Returns the first account of the app's type whose ServerId user data equals server.Id,
        /// or null when none matches.
        /// </summary>
        public static Account IdentifyAccountByServer ( AccountManager accountManager, TaldaTec server )
        {
            Account account = null;

            var accounts = accountManager.GetAccountsByType(Constants.AccountType);

            foreach ( var candidate in accounts )
            {
                var serverId = accountManager.GetUserData(candidate, Constants.ServerId);

                if ( server.Id.Equals(serverId) )
                {
                    account = candidate;

                    break;
                }
            }

            return account;
        }

        /// <summary>
        /// Copies the refresh token from AccountManager's cache onto the server object. The expiry
        /// is parsed with a fallback of 0 when missing or invalid, but it is not written back.
        /// </summary>
        public static void SetTokensToServer ( AccountManager _accountManager, Account account, TaldaTec server, string clientId )
        {
            var expirationStr = _accountManager.GetUserData(account, Constants.Expiration);
            int expiration    = 0;

            int.TryParse(expirationStr, out expiration);

            server.RefreshToken = _accountManager.PeekAuthToken(account, Constants.RefreshToken);
        }

        /// <summary>
        /// Subscribes the handler to the activity's result event and then starts the activity. The
        /// handler must ignore results whose request code differs from requestCode, as the Login
        /// and Create handlers do. If the Forms context is not an SvAppCombatActivity, no activity
        /// starts and the completion source fails.
        /// </summary>
        public static void OpenIntentWithResult ( Intent intent, System.Action<int, Result, Intent> action, TaskCompletionSource<bool> completionSource, int requestCode )
        {
            var sysContext = Xamarin.Forms.Forms.Context;

            if ( sysContext is SvAppCombatActivity )
            {
                var xformsContext = sysContext as SvAppCombatActivity;

                xformsContext.ActivityResultReturned += action;
                xformsContext.StartActivityForResult(intent, requestCode);
            }
            else
                completionSource.TrySetException(new Exception("Forms.Context is not a ApplicationActivity"));
        }


        /// <summary>
        /// Completes when completionSource does. That happens through TokenCompleteAction on the
        /// refresh path, or LoginActionOnComplete on the password path, or on failure through their
        /// exceptions.
        /// </summary>
        public static async Task HandleSignOn ( AccountManager accountManager, TaldaTec server, string clientId, string clientPrivateKey, bool useRefreshToken )
        {
            accountManager = AccountManager.FromContext(Application.Context);
            // The name format matches the one Edit.EditAccountOnComplete uses when it creates the
            // account.
            var account = accountManager.GetAccountsByType(Constants.AccountType).FirstOrDefault(x => x.Name.Equals($"{server.Username}@{server.Alias}"));


            // Without an account there is no stored endpoint or refresh token to sign on with.
            if ( account == null )
                throw new Exception(Resources.AppResources.ExceptionNoAccountAvailable);

            // Clearing the cached token stored under clientId makes AccountManager call the
            // authenticator instead of returning the old token.
            accountManager.InvalidateAuthToken(account.Type, clientId);
            accountManager.InvalidateAuthToken("accountType", "authtoken");
            accountManager.SetAuthToken(account, clientId, null);

            var options = new Bundle();

            options.PutString(Constants.ClientId, clientId);
            options.PutString(Constants.ClientPrivateKey, clientPrivateKey);
            // The authenticator's GetAuthToken reads the refresh token from these options, not
            // from the account. A missing one makes CallRefreshToken return null, which becomes an
            // error.
            options.PutString(Constants.RefreshToken, accountManager.PeekAuthToken(account, Constants.RefreshToken));
            options.PutBoolean(Constants.UseRefreshToken, useRefreshToken);

            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();

            var callback = new OnTokenAcquired(Login.TokenCompleteAction(accountManager, account, server, clientId, completionSource));

            Android.Util.Log.Debug("AccountManager", $"Calling GetAuthToken {DateTime.Now.ToString()} Client: {clientId}");

            if (useRefreshToken)
            {
                //GetAuthToken can be running without the UI thread so just await as normal.
                await accountManager.GetAuthToken(account, clientId, options, true, callback, null).GetResultAsync(30, TimeUnit.Seconds);
            }
            else
            {
                // Shared with the login page. A failed attempt writes its message here so the page
                // can show it while the modal stays open.
                ValueProperty<string> error = new ValueProperty<string>();

                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new LoginContentPage(server.Username, async (user, pass) =>
                {
                    try
                    {
                        // The password exists only in this options bundle, which
                        // ConfirmCredentials reads. It is not stored on the account.
                        options.PutString(Constants.Password, pass);
                        // On success this callback pops the login modal and completes
                        // completionSource.
                        var callback2 = new OnTokenAcquired(Login.LoginActionOnComplete(accountManager, account, server, clientId, completionSource));

                        //ConfirmCredentials needs to run on the main UIThread because it takes an Activity to run.
                        await accountManager.ConfirmCredentials(account, options, Application.Context as Android.App.Activity, callback2, null)
                                            .GetResultAsync(10, TimeUnit.Seconds);
                    }
                    catch ( Exception e )
                    {
                        error.Value = e.Message;
                    }
                }, error));
            }

            Android.Util.Log.Debug("AccountManager", "Waiting for GetAuthToken to complete...");

            // On the login path, awaiting the modal push returns once the page is shown. This wait
            // is what keeps the method open until the user has signed in or failed.
            await completionSource.Task;

            Android.Util.Log.Debug("AccountManager", $"GetAuthToken completed {DateTime.Now.ToString()}");
        }
    }
}
