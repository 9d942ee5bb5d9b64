/*
 * Builds an AccountManager callback that, once the future completes, creates an account named
 * "username@alias" and copies the server's connection settings and refresh token onto it. The
 * authenticator and the helpers read these values back later.
 */
using System;
using Android.Accounts;
using Android.App;
using Android.OS;
using ElvaTo.Models;
using Constants = ElvaTo.Lib.Droid.Dependencies.Accounts.AuthenticationConstants;

namespace ElvaTo.Lib.Droid.Dependencies.Accounts
{
    public static class Edit
    {
        public static Action<IAccountManagerFuture> EditAccountOnComplete ( TaldaTec server, AccountManager accountManager )
        {
            return future =>
                   {
                       var account = new Account($"{server.Username}@{server.Alias}", Constants.AccountType);

                       // The future's result is never read. If AddAccountExplicitly returns false,
                       // for example for an existing account, nothing below is written and
                       // existing data is kept.
                       if ( !accountManager.AddAccountExplicitly(account, "", new Bundle()) )
                           return;

                       accountManager.SetUserData(account, Constants.Host, server.Host);
                       accountManager.SetUserData(account, Constants.Alias, server.Alias);
                       accountManager.SetUserData(account, Constants.UserName, server.Username);
                       // AuthEndPoint receives server.Hostname; the authenticator passes this
                       // value to RegistryService.Update.
                       accountManager.SetUserData(account, Constants.AuthEndPoint, server.Hostname);
                       accountManager.SetUserData(account, Constants.ServerId, server.Id);
                       // Stored as bool.ToString(), the form that bool.TryParse in the
                       // authenticator reads back.
                       accountManager.SetUserData(account, Constants.IgnoreCertificateErrors, server.IgnoreCertificateErrors.ToString());

                       // Stored as an auth token under the RefreshToken type, so HandleSignOn can
                       // read it with PeekAuthToken.
                       accountManager.SetAuthToken(account, Constants.RefreshToken, server.RefreshToken);
                       accountManager.SetUserData(account, Constants.Port, server.Port);
                   };
        }
    }
}
