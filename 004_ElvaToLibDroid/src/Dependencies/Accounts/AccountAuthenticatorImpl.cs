/*
 * Acts as the Android account authenticator for the app's account type and turns AccountManager
 * requests into calls to the OAuth web client. AddAccount only hands back an intent for
 * CreateAccountActivity. ConfirmCredentials logs in with a username and password through
 * CallGetToken, and GetAuthToken renews tokens through CallRefreshToken. Both paths save the
 * refresh token, the access token and the expiry on the account and record the client id. They
 * return either a bundle with the account name, type and auth token, or a bundle that carries only
 * an error message. The async calls are awaited synchronously with .Result because AccountManager
 * expects a bundle back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Exception = System.Exception;
using Java.Util;
using ElvaTo.Models;
using ElvaTo.WebClient;
using ElvaTo.WebServices.OAuth;
using ElvaTo.WebServices.OAuth.Models;
using ElvaTo.Core.RegistryService;
using Constants = ElvaTo.Lib.Droid.Dependencies.Accounts.AuthenticationConstants;

namespace ElvaTo.Lib.Droid.Dependencies.Accounts
{
	/// <summary>
	/// Each public override reads its settings, such as endpoint, username and certificate flag,
	/// from the account's user data written in Edit.EditAccountOnComplete. Per-call secrets, such
	/// as password, refresh token and client keys, come from the options bundle built in
	/// AccountManagerHelpers.HandleSignOn.
	/// </summary>
	public class AccountAuthenticatorImpl : AbstractAccountAuthenticator
	{
		private readonly Context            _context;
		/// <summary>
		/// Set again at the start of ConfirmCredentials, GetAuthToken and both Call* methods.
		/// StoreClientForLogout uses it without setting it, so it must only run after one of those.
		/// </summary>
		private          AccountManager     _accountManager;
		
        public AccountAuthenticatorImpl(Context context) : base(context)
		{
			_context = context;
		}

		/// <summary>
		/// Builds a new registry and client on every call, pointed at the endpoint stored on the
		/// account. One device can therefore hold accounts for several servers without any shared
		/// client state.
		/// </summary>
		private IAuthenticationWebClient GetAuthWebClient ( string endPoint )
        {
			var registryService = new RegistryService();
			registryService.Update(endPoint);

            return new AuthenticationWebClient(registryService, new RawRestClient(new ModernHttpMessageHandlerFactory()));
		}
		
		#region implemented abstract members of AbstractAccountAuthenticator
		
		/// <summary>
		/// Adds no account itself; the returned bundle only holds the intent. Android then starts
		/// CreateAccountActivity with the original response object, and that activity completes the
		/// flow.
		/// </summary>
		public override Bundle AddAccount ( AccountAuthenticatorResponse response, string accountType, string authTokenType, string[] requiredFeatures, Bundle options )
		{
			Android.Util.Log.Debug("AccountManager", "Add Account Called");

			var result = new Bundle();

			var intent = new Intent(_context, typeof(CreateAccountActivity));

			// The response travels with the intent so the activity can report its result back to
			// the AccountManager caller.
			intent.PutExtra("accountAuthenticatorResponse", response);
			intent.PutExtra(Constants.ClientId, "");
			intent.PutExtra(Constants.ClientPrivateKey, "");

			// A bundle holding KeyIntent tells AccountManager that user interaction is needed
			// rather than a finished result.
			result.PutParcelable(AccountManager.KeyIntent, intent);

			Android.Util.Log.Debug("AccountManager", "Add Account Bundle returned");

			return result;
		}

		/// <summary>
		/// Password login used by the login page in HandleSignOn. Any exception is turned into a
		/// bundle with only an error message, so LoginActionOnComplete always gets a bundle to
		/// inspect.
		/// </summary>
		public override Bundle ConfirmCredentials ( AccountAuthenticatorResponse response, Account account, Bundle options )
		{
			try{
				Android.Util.Log.Debug("AccountManager", $"Credentials called.");

				_accountManager = AccountManager.FromContext(_context);

				Android.Util.Log.Debug("AccountManager", $"CredentialsTokenRequestParameters set.");

				// The flag is stored as a bool's string form. If it is missing or cannot be
				// parsed, TryParse leaves ignoreCerts false.
				bool.TryParse(_accountManager.GetUserData(account, Constants.IgnoreCertificateErrors), out var ignoreCerts);
                var endPoint = _accountManager.GetUserData(account, Constants.AuthEndPoint);

				var parameters = new GetTokenParameters(ignoreCerts)
				                 {
					                 Username   = _accountManager.GetUserData(account, Constants.UserName),
					                 Password   = options.GetString(Constants.Password), //This is coming from the main screen

					                 ClientId         = options.GetString(Constants.ClientId),
					                 ClientPublicKey  = options.GetString(Constants.ClientId),
					                 ClientPrivateKey = options.GetString(Constants.ClientPrivateKey)
				                 };

				Android.Util.Log.Debug("AccountManager", $"CredentialsTokenRequestParameters set2.");

				// Blocks until the token request finishes. CallGetToken handles its own
				// exceptions, so this normally returns either a success or an error bundle.
				return CallGetToken(account, endPoint, parameters).Result;
			}catch(Exception ee){
				var bundle = new Bundle();
				// "errorMessage" is the string value of AccountManager.KeyErrorMessage, the key
				// LoginActionOnComplete checks.
				bundle.PutString("errorMessage", ee.Message);

				return bundle;
			}
		}

        /// <summary>
        /// Property editing is not implemented and always returns an empty bundle.
        /// </summary>
        public override Bundle EditProperties ( AccountAuthenticatorResponse response, string accountType )
		{
			Android.Util.Log.Debug("AccountManager", "EditProperties");

			var result = new Bundle();


			return result;
		}

		/// <summary>
		/// Renews tokens with the refresh token the caller passed in options. The authTokenType
		/// argument is not read; CallRefreshToken stores the access token under the ClientId from
		/// options instead.
		/// </summary>
		public override Bundle GetAuthToken ( AccountAuthenticatorResponse response, Account account, string authTokenType, Bundle options )
		{
			Android.Util.Log.Debug("AccountManager", $"GetAuthToken called with RefreshToken{DateTime.Now.ToString()}");

			// Must be set before the InvalidateAuthToken call below, and CallRefreshToken also
			// depends on it.
			_accountManager = AccountManager.FromContext(_context);

			bool.TryParse(_accountManager.GetUserData(account, Constants.IgnoreCertificateErrors), out var ignoreCerts);
            var endPoint = _accountManager.GetUserData(account, Constants.AuthEndPoint);

			var parameters = new RefreshTokenParameters(ignoreCerts)
			                 {
				                 RefreshToken     = options.GetString(Constants.RefreshToken),

				                 ClientId         = options.GetString(Constants.ClientId),
				                 ClientPublicKey  = options.GetString(Constants.ClientId),
				                 ClientPrivateKey = options.GetString(Constants.ClientPrivateKey)
                             };

			// A null result means no refresh token was supplied. A bundle containing
			// KeyErrorMessage means the server call or the response failed.
			var bundle = CallRefreshToken(account, endPoint, parameters).Result;

			if ( bundle != null && !bundle.ContainsKey(AccountManager.KeyErrorMessage) )
				return bundle;

			// This text stays only when bundle is null. Otherwise it is replaced by the error the
			// refresh produced.
			var errorMessage = "result was null";
            
			if ( bundle != null )
				errorMessage = bundle.GetString(AccountManager.KeyErrorMessage);

			Android.Util.Log.Debug("AccountManager", $"RefreshToken Invalidated. Reason: {errorMessage}");

			// Removes the rejected refresh token from AccountManager's cache, so a later
			// PeekAuthToken in HandleSignOn no longer returns it.
			if ( !string.IsNullOrEmpty(parameters.RefreshToken) )
				_accountManager.InvalidateAuthToken(account.Type, parameters.RefreshToken);

			// Ensures the caller always receives a bundle with KeyErrorMessage.
			// TokenCompleteAction then raises SvUnauthorizedException instead of treating the
			// result as success.
			if ( bundle == null )
			{
				bundle = new Bundle();
				bundle.PutString(AccountManager.KeyErrorMessage, errorMessage);
			}

			return bundle;
		}
		
		/// <summary>
		/// Returns null when there is no refresh token. It returns an error bundle when the result
		/// is null, carries an Error, or throws. On success it writes the new tokens and returns
		/// the name, type and access token bundle.
		/// </summary>
		private async Task<Bundle> CallRefreshToken ( Account account, string endpoint, RefreshTokenParameters parameters )
		{
			//Are we fetching before? If so, no refresh token.
			if ( string.IsNullOrEmpty(parameters.RefreshToken) )
				return null;
			
			Android.Util.Log.Debug("AccountManager", "CallRefreshToken() " + DateTime.Now.ToString());
			
			try{
                _accountManager = AccountManager.FromContext(_context);
                
                Android.Util.Log.Debug("AccountManager", "Call with refresh token.");

                var authWebClient = GetAuthWebClient(endpoint);

				var result = await authWebClient.RefreshToken(parameters, CancellationToken.None);
				
                Android.Util.Log.Debug("AccountManager", "Call finished.");
                
                // A response with a non-empty Error is treated as a failure even though the call
                // completed.
                if ( result == null || !string.IsNullOrEmpty(result.Error) )
                {

                    var status = result == null ? "Empty token received" : result.Error;
                    Android.Util.Log.Debug("AccountManager", "GetTokenWithRefreshToken Error: " + status);

                    var bundle = new Bundle();
                    bundle.PutString(AccountManager.KeyErrorMessage, result == null ? "Empty token received" : result.Error);

                    return bundle;
                }

                Android.Util.Log.Debug("AccountManager", $"Got tokens");

                //Write the new acquired refreshToken.
                _accountManager.SetAuthToken(account, Constants.RefreshToken, result.RefreshToken);

                //Write the new clientId (accessToken)
                _accountManager.SetAuthToken(account, parameters.ClientId, result.AccessToken);
                // The expiry sits in user data rather than in the token cache. SetTokensToServer
                // later reads it back with int.TryParse.
                _accountManager.SetUserData(account, Constants.Expiration, result.ExpiresIn.ToString(CultureInfo.CurrentCulture));

				// Runs only after the tokens have been stored, so the client list names only
				// clients that actually received a token.
				StoreClientForLogout(account, parameters.ClientId);

                // Holding KeyAuthtoken is what TokenCompleteAction checks to mark the sign-on as
                // successful.
                var authBundle = new Bundle();

                authBundle.PutString(AccountManager.KeyAccountName, account.Name);
                authBundle.PutString(AccountManager.KeyAccountType, account.Type);
                authBundle.PutString(AccountManager.KeyAuthtoken, result.AccessToken);

				return authBundle;

			}catch(Exception ee){
                var bundle = new Bundle();

                Android.Util.Log.Debug("AccountManager", "Exception(CallRefreshToken)" + ee.Message + ee.InnerException?.Message);
                
                bundle.PutString(AccountManager.KeyErrorMessage, ee.Message);

                return bundle;
			}
		}
		
		/// <summary>
		/// Keeps a '|'-separated list of client ids in the account's "clients" user data and adds
		/// each id only once. For example, "a|b" plus "c" gives "a|b|c", while "a|b" plus "a" stays
		/// "a|b". A missing or empty value starts a new list.
		/// </summary>
		private void StoreClientForLogout(Account account, string clientId)
		{
            var clientsStr = _accountManager.GetUserData(account, "clients");
			var clients = !string.IsNullOrEmpty(clientsStr)
                              ? clientsStr.Split('|').ToList()
                              : new List<string>();

			if ( !clients.Contains(clientId) ) 
				clients.Add(clientId);

			_accountManager.SetUserData(account, "clients", string.Join("|", clients));
		}

		/// <summary>
		/// Password-grant counterpart of CallRefreshToken. The success and error bundles have the
		/// same shape, so ConfirmCredentials can return either one directly.
		/// </summary>
		private async Task<Bundle> CallGetToken ( Account account, string endPoint, GetTokenParameters parameters )
		{
			try{
				_accountManager = AccountManager.FromContext(_context);
				Android.Util.Log.Debug("AccountManager", $"CallGetToken endpoint: {endPoint}  {DateTime.Now.ToString()} Cid: {parameters.ClientId}");

                var authWebClient = GetAuthWebClient(endPoint);

				var result = await authWebClient.GetToken(parameters, CancellationToken.None);

                Android.Util.Log.Debug("AccountManager", $"_authWebClient.GetToken completed {result}");

				// Same failure rule as the refresh path: a null result or a non-empty Error yields
				// a bundle holding only KeyErrorMessage.
				if ( result == null || !string.IsNullOrEmpty(result.Error) )
				{
                    Android.Util.Log.Debug("AccountManager", $"_authWebClient.GetToken error {result}");

					var bundle = new Bundle();

					bundle.PutString(AccountManager.KeyErrorMessage, result == null ? "Empty token received" : result.Error);

					return bundle;
				}

				Android.Util.Log.Debug("AccountManager", "_authWebClient.GetToken success");

				//Write the new acquired refreshToken.
				_accountManager.SetAuthToken(account, Constants.RefreshToken, result.RefreshToken);

				//Write the new clientId (accessToken)
				_accountManager.SetAuthToken(account, parameters.ClientId, result.AccessToken);
				_accountManager.SetUserData(account, Constants.Expiration, result.ExpiresIn.ToString(CultureInfo.CurrentCulture));

				StoreClientForLogout(account, parameters.ClientId);

				var authBundle = new Bundle();

				authBundle.PutString(AccountManager.KeyAccountName, account.Name);
				authBundle.PutString(AccountManager.KeyAccountType, account.Type);
				authBundle.PutString(AccountManager.KeyAuthtoken, result.AccessToken);

				return authBundle;
			}catch(Exception ee){
				Android.Util.Log.Debug("AccountManager", $"_authWebClient.GetToken exception {ee.Message}" +
				                                         $"Source :{ee.Source} Type: {ee.GetType()?.ToString()}");
            
				// With no message and no inner exception, the returned bundle is empty.
				// LoginActionOnComplete then matches none of its branches.
				var bundle = new Bundle();

				if ( !string.IsNullOrEmpty(ee.Message) )
					bundle.PutString(AccountManager.KeyErrorMessage, ee.Message);

				// The inner exception's message is written under the same key and replaces the
				// outer one. For example, a wrapper with message "A" and inner message "B" yields
				// "B".
				if ( ee.InnerException != null )
				{
					bundle.PutString(AccountManager.KeyErrorMessage, ee.InnerException.Message);

					Android.Util.Log.Debug("AccountManager", "Inner exception: " +
					                                         $"{ee.InnerException.Message} Type: {ee.InnerException.GetType()?.ToString()}");
				}

				return bundle;
			}
		}

        public void GetAccounts ( )
		{
		}

		/// <summary>
		/// The three overrides below are not supported and throw if AccountManager calls them.
		/// </summary>
		public override string GetAuthTokenLabel(string authTokenType)
		{
			throw new System.NotSupportedException();
		}

		public override Bundle HasFeatures(AccountAuthenticatorResponse response, Account account, string[] features)
		{
			throw new System.NotSupportedException();
		}

		public override Android.OS.Bundle UpdateCredentials(AccountAuthenticatorResponse response, Android.Accounts.Account account, string authTokenType, Android.OS.Bundle options)
		{
			throw new System.NotSupportedException();
		}

        #endregion
    }
}
