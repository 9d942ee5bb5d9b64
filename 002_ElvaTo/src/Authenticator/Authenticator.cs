/*
 * Authenticates requests for one account against an OAuth server. Login gets the first tokens;
 * each Request checks State, renews the access token under a lock when it is missing or expired,
 * hands the callback the ignore-certificate flag and a Bearer header, and renews and retries once
 * when the server refuses it. A refused refresh or a Logout clears both tokens, which turns State
 * to Disabled.
 */
using Net.Shared.Property;
using ElvaTo.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaTo.Authenticator
{
    /// <summary>
    /// Handlers get the account id and the message of the refused refresh.
    /// </summary>
    public delegate void AuthErrorEventHandler(string serverId, string message);

    public interface IAuthenticator
    {
        event EventHandler<string> RefreshTokenUpdated;
        event EventHandler LoggedOut;

        event AuthErrorEventHandler AuthError;

        /// <summary>
        /// In Authenticator the callback gets the ignore-certificate flag and a scheme and token
        /// pair, and can run twice for one request.
        /// </summary>
        Task<T> Request<T>(Func<bool, KeyValuePair<string, string>, Task<T>> request);

        Task Request(Func<bool, KeyValuePair<string, string>, Task> request);

        Task Login(string userName, string password);

        Task Logout();

        ValueProperty<string> RefreshToken { get; }

        ValueProperty<bool> IgnoreCertificateErrors { get; }
        ValueProperty<bool> IgnoreConnectionErrors { get; }
        Cached<bool> Working { get; }

        string AccountId { get; }

        bool Connenting { get; }

        AuthenticationState State { get; }

        void ResetCertificateErrors();

        void Cancel();
    }
}

namespace ElvaTo.Authenticator
{
    using System.Threading;
    using ElvaTo.Core.RegistryService;
    using ElvaTo.Exceptions;
    using ElvaTo.WebClient;
    using ElvaTo.WebServices.OAuth;
    using ElvaTo.WebServices.OAuth.Models;
    using Net.Shared.Helpers;

    /// <summary>
    /// OAuth authentication of one account: logs in with the password grant, keeps the access
    /// token, renews it with the refresh_token grant when it expires or is refused, and hands each
    /// request the "Bearer" authorization header.
    /// </summary>
    public class Authenticator : IAuthenticator
    {
        private readonly IRegistryService _registryService;
        /// <summary>
        /// Serializes renewals so requests that find the token expired together make one refresh
        /// call.
        /// </summary>
        private readonly AsyncLock _tokenLock = new AsyncLock();
        private IAuthenticationWebClient _webClient;
        /// <summary>
        /// Set only while Login runs; Connenting and Cancel read it.
        /// </summary>
        private CancellationTokenSource _connecting;
        private string _accessToken;
        private DateTime _accessTokenExpiration;

        public event EventHandler<string> RefreshTokenUpdated;
        public event EventHandler LoggedOut;
        public event AuthErrorEventHandler AuthError;

        public ValueProperty<string> RefreshToken { get; }
        public ValueProperty<bool> IgnoreCertificateErrors { get; }
        public ValueProperty<bool> IgnoreConnectionErrors { get; }
        public Cached<bool> Working { get; }
        public string AccountId { get; }
        public bool Connenting => _connecting != null;

        /// <summary>
        /// Computed on each read. A new instance with a stored refresh token is AccessTokenExpired,
        /// since it has no access token yet, so its first Request refreshes.
        /// </summary>
        public AuthenticationState State =>
            string.IsNullOrEmpty(RefreshToken.Value) ? AuthenticationState.Disabled
            : _accessToken != null && DateTime.UtcNow < _accessTokenExpiration ? AuthenticationState.Working
            : AuthenticationState.AccessTokenExpired;

        public Authenticator(string accountId, string refreshToken, bool ignoreCertificateErrors, bool ignoreConnectionErrors, IRegistryService registryService)
        {
            AccountId = accountId;
            _registryService = registryService;
            RefreshToken = new ValueProperty<string>(refreshToken);
            IgnoreCertificateErrors = new ValueProperty<bool>(ignoreCertificateErrors);
            IgnoreConnectionErrors = new ValueProperty<bool>(ignoreConnectionErrors);
            // True whenever a refresh token is stored, even with an expired access token;
            // SetTokens and Disable refresh the cache after changing tokens.
            Working = new Cached<bool>(() => State != AuthenticationState.Disabled).DependsOn(RefreshToken);
            IgnoreCertificateErrors.PropertyChanged += (s, e) => ResetCertificateErrors();
        }

        /// <summary>
        /// Created on first use, so ResetCertificateErrors does nothing before that.
        /// </summary>
        private IAuthenticationWebClient WebClient => _webClient ?? (_webClient = new AuthenticationWebClient(_registryService, new RawRestClient()));

        /// <summary>
        /// Read anew each time, so a retry after Refresh sends the new token.
        /// </summary>
        private KeyValuePair<string, string> Header => new KeyValuePair<string, string>("Bearer", _accessToken);

        private void SetTokens(GetTokenResult result)
        {
            _accessToken = result.AccessToken;
            // ExpiresIn is in seconds; zero or less falls back to 3600, one hour from now.
            _accessTokenExpiration = DateTime.UtcNow.AddSeconds(result.ExpiresIn > 0 ? result.ExpiresIn : 3600);
            // Only a non-empty, different refresh token from the server replaces the stored one
            // and raises the event.
            if (!string.IsNullOrEmpty(result.RefreshToken) && result.RefreshToken != RefreshToken.Value)
            {
                RefreshToken.Value = result.RefreshToken;
                RefreshTokenUpdated?.Invoke(this, result.RefreshToken);
            }
            Working.UpdateCache();
        }

        /// <summary>
        /// Gets a new access token with the refresh token. A refused refresh token disables the
        /// account and raises AuthError.
        /// </summary>
        private async Task Refresh(string usedToken)
        {
            // Example: two requests see token t1 expired and call Refresh(t1); the first stores
            // t2, and the second then finds t2 with State Working and returns without a call.
            using (await _tokenLock.LockAsync())
            {
                // Another request renewed the token while this one waited.
                if (_accessToken != usedToken && State == AuthenticationState.Working)
                    return;
                // Thrown outside the try, so it neither disables again nor raises AuthError.
                if (State == AuthenticationState.Disabled)
                    throw new SvUnauthorizedException();
                var refreshToken = RefreshToken.Value;
                try
                {
                    // Not cancellable: Cancel stops only Login.
                    var result = await WebClient.RefreshToken(new RefreshTokenParameters(IgnoreCertificateErrors.Value, refreshToken), CancellationToken.None);
                    // A logout or disable while the refresh ran stands: the answer is dropped,
                    // and its refusal is not reported.
                    if (RefreshToken.Value != refreshToken)
                        throw new SvUnauthorizedException();
                    SetTokens(result);
                }
                catch (SvUnauthorizedException ex) when (RefreshToken.Value == refreshToken)
                {
                    Disable();
                    AuthError?.Invoke(AccountId, ex.Message);
                    throw;
                }
            }
        }

        private void Disable()
        {
            // With the refresh token gone State is Disabled, so later requests fail at once and
            // Working turns false.
            _accessToken = null;
            RefreshToken.Value = null;
            RefreshTokenUpdated?.Invoke(this, null);
            Working.UpdateCache();
        }

        public async Task<T> Request<T>(Func<bool, KeyValuePair<string, string>, Task<T>> request)
        {
            // On a disabled account this throws SvUnauthorizedException before the callback runs.
            if (State != AuthenticationState.Working)
                await Refresh(_accessToken);
            // Captured so the retry's Refresh can see whether another request already replaced
            // this token.
            var token = _accessToken;
            try
            {
                return await request(IgnoreCertificateErrors.Value, Header);
            }
            catch (SvUnauthorizedException)
            {
                // The server refused the access token: renew it once and try again.
                await Refresh(token);
                // Outside any catch, so a second refusal reaches the caller.
                return await request(IgnoreCertificateErrors.Value, Header);
            }
        }

        public Task Request(Func<bool, KeyValuePair<string, string>, Task> request) =>
            Request<bool>(async (secure, header) => { await request(secure, header); return true; });

        public async Task Login(string userName, string password)
        {
            // Makes Connenting true and lets Cancel abort both the endpoint load and the token
            // call.
            var connecting = _connecting = new CancellationTokenSource();
            try
            {
                // The endpoints are read first; the account's settings reach this authenticator
                // through posted changes, which have run by the time the token is asked for.
                await _registryService.EnsureLoaded(connecting.Token);
                var result = await WebClient.GetToken(new GetTokenParameters(userName, password, IgnoreCertificateErrors.Value), connecting.Token);
                // A missing result or empty access token counts as a refusal, carrying the
                // server's error text if any.
                if (result == null || string.IsNullOrEmpty(result.AccessToken))
                    throw new SvUnauthorizedException(result?.Error);
                SetTokens(result);
            }
            finally
            {
                _connecting = null;
            }
        }

        public async Task Logout()
        {
            // The server is told only when an access token exists; without one the local state is
            // still cleared.
            if (_accessToken != null)
                await WebClient.Logout(new RequestParameters(_accessToken, IgnoreCertificateErrors.Value), CancellationToken.None);
            Disable();
            LoggedOut?.Invoke(this, EventArgs.Empty);
        }

        public void ResetCertificateErrors()
        {
            _webClient?.ResetRawRestClient();
        }

        public void Cancel()
        {
            _connecting?.Cancel();
        }
    }
}
