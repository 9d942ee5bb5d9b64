/*
 * Calls an OAuth service whose base URL and version come from a registry service. Each operation
 * first awaits EnsureLoaded and reads AuthenticationEndPoint, and it goes on only when that
 * endpoint exists and its version is at most MaxSupportedVersion. Token requests post form-encoded
 * password or refresh-token grants through IRawRestClient and parse the JSON reply into
 * GetTokenResult, while logout posts with no body and counts any non-empty HTML reply as success.
 * Password renewal opens the change-password URL through the Xamarin.Essentials Launcher. An
 * unsupported endpoint is logged and raises NotSupportedException, but IsSupported and Logout turn
 * any failure into false.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Net.Shared.Helpers;
using Net.Shared.Property;

using ElvaTo.Core.RegistryService;
using ElvaTo.WebClient;
using ElvaTo.Core.AppConfiguration;
using ElvaTo.WebServices.OAuth.Models;
using System.Collections.Generic;

#pragma warning disable CA1303

namespace ElvaTo.WebServices.OAuth
{
    public class AuthenticationWebClient : IAuthenticationWebClient
    {
        /// <summary>
        /// Upper bound, cast to SemVersion before each comparison; an endpoint reporting a higher
        /// VersionNumber is treated as unsupported.
        /// </summary>
        public const string MaxSupportedVersion = "2.0";

        private readonly IRawRestClient _rawRestClient;

        private readonly AuthenticationRegistry _registry;
        private readonly IRegistryService _registryService;

        public AuthenticationWebClient(
            IRegistryService registryService,
            IRawRestClient rawRestClient)
        {
            _registryService = registryService;
            // registryService is not null-checked here, so it must be non-null before any method
            // that calls EnsureLoaded runs.
            _rawRestClient = rawRestClient ?? throw new ArgumentNullException(nameof(rawRestClient));
            _registry = new AuthenticationRegistry();
        }

        public void ResetRawRestClient() => _rawRestClient.Reset();

        /// <inheritdoc />
        public async Task<bool> IsSupported(CancellationToken token)
        {
            try
            {
                // Passes 0 as the frame number rather than Config.GetFrameNumber(); the catch
                // below also maps load failures and cancellation to false.
                await _registryService.EnsureLoaded(token, 0);
                var ep = _registryService.AuthenticationEndPoint.Value;
                return ep != null &&
                       ep.VersionNumber <= (SemVersion)MaxSupportedVersion;
            }
            catch
            {
                return false;
            }
        }

        public async Task RenewPassword(CancellationToken token)
        {
            // The frame number is passed to EnsureLoaded and tags the warning written when the
            // endpoint is unsupported.
            var frame = Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var ep = _registryService.AuthenticationEndPoint.Value;
            if (ep != null
                && ep.VersionNumber <= (SemVersion)MaxSupportedVersion)
            {
                // Opens the change-password page outside the app; no server reply comes back to
                // this method.
                await Launcher.OpenAsync(_registry.PasswordExpired(ep.Url));
            }
            else
            {
                Messager.LogWarn("[Authenticator]", $"[{frame}] RenewPassword is not supported {ep}");
                throw new NotSupportedException("OAuth");
            }
        }

        /// <inheritdoc />
        public async Task<GetTokenResult> GetToken(GetTokenParameters parameters, CancellationToken token)
        {
            var frame = Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var ep = _registryService.AuthenticationEndPoint.Value;
            if (ep != null
                && ep.VersionNumber <= (SemVersion)MaxSupportedVersion)
            {

                // The using declaration disposes the form content only after the awaited
                // RawRequest inside this block has completed.
                using var body = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    {"grant_type", "password"},
                    {"username", parameters.Username},
                    {"password", parameters.Password},
                    {"scope", parameters.Scopes},
                    {"client_publickey", parameters.ClientPublicKey},
                    {"client_privatekey", parameters.ClientPrivateKey},
                });
                // The Bearer header carries parameters.AccessToken, which TokenRequestParameters
                // sets to an empty string unless the caller changes it; the lambda parses the
                // reply body into GetTokenResult.
                return await _rawRestClient.RawRequest(
                    new KeyValuePair<HttpMethod, string>(HttpMethod.Post, _registry.GetToken(ep.Url)),
                    parameters.IgnoreCertificateErrors,
                    new KeyValuePair<string, string>("Bearer", parameters.AccessToken),
                    body,
                    x => WebClient.WebClient.JsonResponse<GetTokenResult>(x, frame),
                    token);
            }

            // Reached when the endpoint is missing or newer than MaxSupportedVersion, so ep may be
            // null in this message.
            Messager.LogWarn("[Authenticator]", $"[{frame}] GetToken is not supported {ep}");
            throw new NotSupportedException("OAuth");
        }

        public async Task<GetTokenResult> RefreshToken(RefreshTokenParameters parameters, CancellationToken token)
        {
            var frame = Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var ep = _registryService.AuthenticationEndPoint.Value;
            if (ep != null
                && ep.VersionNumber <= (SemVersion)MaxSupportedVersion)
            {

                // Posts to the same token URL as GetToken and differs only in grant_type and in
                // sending the refresh token in place of username and password.
                Dictionary<string, string> body = new Dictionary<string, string>();
                body.Add("grant_type", "refresh_token");

                body.Add("refresh_token", parameters.RefreshToken);
                body.Add("scope", parameters.Scopes);
                body.Add("client_publickey", parameters.ClientPublicKey);
                body.Add("client_privatekey", parameters.ClientPrivateKey);
                using var tokenBody = new FormUrlEncodedContent(body);
                return await _rawRestClient.RawRequest(
                    new KeyValuePair<HttpMethod, string>(HttpMethod.Post, _registry.GetToken(ep.Url)),
                    parameters.IgnoreCertificateErrors,
                    new KeyValuePair<string, string>("Bearer", parameters.AccessToken),
                    tokenBody,
                    x => WebClient.WebClient.JsonResponse<GetTokenResult>(x, frame),
                    token);
            }

            Messager.LogWarn("[Authenticator]", $"[{frame}] RefreshToken is not supported {ep}");
            throw new NotSupportedException("OAuth");
        }

        public async Task<bool> Logout(RequestParameters parameters, CancellationToken token)
        {
            try
            {
                var frame = Config.GetFrameNumber();
                await _registryService.EnsureLoaded(token, frame);
                var ep = _registryService.AuthenticationEndPoint.Value;
                if (ep != null
                    && ep.VersionNumber <= (SemVersion) MaxSupportedVersion)
                {
                    // Null content sends the POST with no body; HtmlResponse supplies the reply
                    // text, and a null or empty text counts as failure.
                    var response = await _rawRestClient.RawRequest(
                        new KeyValuePair<HttpMethod, string>(HttpMethod.Post, _registry.Logout(ep.Url)),
                        parameters.IgnoreCertificateErrors,
                        new KeyValuePair<string, string>("Bearer", parameters.AccessToken),
                        null, //No content required
                        x => WebClient.WebClient.HtmlResponse(x, frame),
                        token);

                    return !string.IsNullOrEmpty(response);
                }

                Messager.LogWarn("[Authenticator]", $"[{frame}] Logout is not supported {ep}");
                // The catch below catches this throw, so an unsupported endpoint also yields false
                // rather than an exception.
                throw new NotSupportedException("OAuth");
            }
            catch (Exception)
            {
                return false; //Do not throw exception at logout: situation where user is already logged out
            }
        }
    }
}
