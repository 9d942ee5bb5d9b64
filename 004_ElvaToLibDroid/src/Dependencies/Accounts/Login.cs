/*
 * Provides the callbacks that finish a sign-on. ActivityResultLogin handles the login activity's
 * result, LoginActionOnComplete handles the ConfirmCredentials future, and TokenCompleteAction
 * handles the GetAuthToken future. Each one reports through the TaskCompletionSource that
 * HandleSignOn awaits. Error bundles and failures become SvUnauthorizedException, and success
 * copies the refreshed token onto the server object.
 */
using System;
using System.Threading.Tasks;
using Android.Accounts;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Widget;
using ElvaTo.Accounts;
using ElvaTo.Exceptions;
using ElvaTo.Models;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace ElvaTo.Lib.Droid.Dependencies.Accounts
{
    public static class Login
    {
        /// <summary>
        /// Request code 1664 is the one TokenCompleteAction passes to OpenIntentWithResult. Results
        /// for other codes are ignored, because every handler on the shared activity event receives
        /// each result.
        /// </summary>
        public static Action<int, Result, Android.Content.Intent> ActivityResultLogin ( TaskCompletionSource<bool> completionSource )
        {
            return ( req, res, intent ) =>
                   {
                       try
                       {
                           if ( req != 1664 )
                               return; //this is not for me
                           Log.Debug("AccountManager", $"LoginActivity try result: {res}");

                           switch ( res )
                           {
                               case Result.Ok:
                                   completionSource.TrySetResult(true);

                                   break;
                               case Result.Canceled:
                                   completionSource.TrySetException(new TaskCanceledException());

                                   break;
                               default:
                                   completionSource.TrySetException(new NotSupportedException("Unexpected LoginActivity result: " + res));

                                   break;
                           }
                       }
                       catch ( Exception e )
                       {
                           completionSource.TrySetException(e);
                       }
                   };
        }

        /// <summary>
        /// Examines the bundle ConfirmCredentials returns. A null bundle or an error message shows
        /// a toast and fails with SvUnauthorizedException. A bundle holding the account name counts
        /// as success: it copies the token, closes the login modal, then completes. A bundle
        /// matching none of these cases leaves completionSource untouched.
        /// </summary>
        public static Action<IAccountManagerFuture> LoginActionOnComplete ( AccountManager accountManager, Account account, TaldaTec server, string clientId, TaskCompletionSource<bool> completionSource )
        {
            return async future =>
                   {
                       try
                       {
                           Android.Util.Log.Debug("AccountManager", "ConfirmCredentials completed {0} at {1}", future.Result, DateTime.Now);

                           var cBundle = future.Result as Bundle;

                           if ( cBundle == null )
                           {
                               Android.Util.Log.Debug("AccountManager", $"ConfirmCredentials cBundle is empty");
                               Toast.MakeText(Application.Context, "Unexpected authentication error", ToastLength.Short).Show();
                               completionSource.TrySetException(new SvUnauthorizedException("Unexpected authentication error occurs"));
                           }
                           else if ( cBundle.ContainsKey(AccountManager.KeyErrorMessage) )
                           {
                               var errorMessage = cBundle.GetString(AccountManager.KeyErrorMessage);
                               Android.Util.Log.Debug("AccountManager", "ConfirmCredentials cBundle contains error {0}", errorMessage);

                               Toast.MakeText(Application.Context, errorMessage, ToastLength.Long).Show();
                               completionSource.TrySetException(new SvUnauthorizedException(errorMessage));
                           }
                           else if ( cBundle.ContainsKey(AccountManager.KeyAccountName) )
                           {
                               Android.Util.Log.Debug("AccountManager", "ConfirmCredentials success: {0}", clientId);

                               AccountManagerHelpers.SetTokensToServer(accountManager, account, server, clientId);

                               // The modal closes before completion, so the code waiting on
                               // completionSource resumes with the login page already gone.
                               await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();

                               completionSource.SetResult(true);
                           }

                           Android.Util.Log.Debug("AccountManager", "ConfirmCredentials callback finished");
                       }
                       catch ( Exception e )
                       {
                           Toast.MakeText(Application.Context, e.Message, ToastLength.Short).Show();
                           completionSource.TrySetException(e);
                       }
                   };
        }

        /// <summary>
        /// Checks are ordered: a null or failed future, then a pending intent, then an error
        /// message, then a token. A bundle with an intent therefore always starts the login
        /// activity, even if it also holds other keys.
        /// </summary>
        public static Action<IAccountManagerFuture> TokenCompleteAction ( AccountManager accountManager, Account account, TaldaTec server, string clientId, TaskCompletionSource<bool> completionSource )
        {
            return ( future ) =>
                   {
                       Bundle bundle = null;

                       try
                       {
                           // Reading Result throws the Java exceptions listed below when the
                           // request failed or was cancelled. Each is logged and treated as a null
                           // bundle.
                           bundle = future.Result as Bundle;
                       }
                       catch ( Android.Accounts.AuthenticatorException ae )
                       {
                           Android.Util.Log.Debug("AccountManager", $"AuthenticatorException: {ae.Message} Stack: {ae.StackTrace}");

                           bundle = null;
                       }
                       catch ( Android.Accounts.OperationCanceledException oe )
                       {
                           Android.Util.Log.Debug("AccountManager", $"OperationCanceledException: {oe.Message} Inner: {oe.InnerException?.Message}");

                           bundle = null;
                       }
                       catch ( Java.IO.IOException ioe )
                       {
                           Android.Util.Log.Debug("AccountManager", $"IOException: {ioe.Message} Stack: {ioe.StackTrace}");
                           bundle = null;
                       }

                       if ( bundle == null )
                       {
                           Log.Debug("AccountManager", "OnTokenAcquired: Bundle is null");
                           completionSource.TrySetException(new SvUnauthorizedException("Unexpected authentication error occurs"));

                           return;
                       }

                       if ( bundle.ContainsKey(AccountManager.KeyIntent) )
                       {
                           Log.Debug("AccountManager", "OnTokenAcquired: Bundle contains KeyIntent");

                           var intent = bundle.GetParcelable(AccountManager.KeyIntent, Java.Lang.Class.FromType(typeof(Android.Content.Intent))) as
                                                Android.Content.Intent;

                           // Result handling passes to ActivityResultLogin, which completes the
                           // same completionSource when the activity returns with code 1664.
                           AccountManagerHelpers.OpenIntentWithResult(intent, ActivityResultLogin(completionSource), completionSource, 1664);

                           return;
                       }

                       if ( bundle.ContainsKey(AccountManager.KeyErrorMessage) )
                       {
                           var exceptionMessage = bundle.GetString(AccountManager.KeyErrorMessage);
                           Log.Debug("AccountManager", "OnTokenAcquired: Bundle contains KeyErrorMessage: {0}", exceptionMessage);

                           completionSource.TrySetException(new SvUnauthorizedException(exceptionMessage));

                           return;
                       }

                       if ( bundle.ContainsKey(AccountManager.KeyAuthtoken) )
                       {
                           Log.Debug("AccountManager", "OnTokenAcquired: Bundle contains KeyAuthtoken");

                           // The access token in the bundle is not read here. The server receives
                           // the refresh token that the authenticator has just stored.
                           AccountManagerHelpers.SetTokensToServer(accountManager, account, server, clientId);

                           completionSource.TrySetResult(true);

                           return;
                       }

                       Log.Debug("AccountManager", "OnTokenAcquired: Unexpected bundle");
                       completionSource.TrySetException(new SvUnauthorizedException("Unexpected authentication error occurs"));
                   };
        }
    }
}
