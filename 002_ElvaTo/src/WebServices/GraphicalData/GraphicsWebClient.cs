/*
 * Turns the registry's GraphicalData endpoint into authenticated web-view sources and a health
 * check. Each public call first awaits _registryService.EnsureLoaded and reads
 * GraphicalDataEndPoint. It accepts the endpoint only when it is non-null and its VersionNumber is
 * not above MaxSupportedVersion. An accepted call takes its URL from GraphicalDataRegistry and
 * gets an authentication header through _authenticator.Request, which wraps the web client. It
 * then returns an SvUrlWebViewSource that carries that header as Authorization. A rejected call
 * logs a warning and throws NotSupportedException, while Ping records its outcome on the shared
 * Status object instead of throwing.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ElvaTo.Authenticator;
using ElvaTo.Core;
using ElvaTo.Core.RegistryService;
using ElvaTo.Models;
using ElvaTo.Pages.BrareTro;
using ElvaTo.Resources;
using ElvaTo.WebClient;
using Xamarin.Forms;
using ServiceEndpoint = ElvaTo.Core.RegistryService.ServiceEndpoint;
using ServerHealthManager = ElvaTo.Core.ServerManagement.ServerHealthManager;

namespace ElvaTo.WebServices.GraphicalData
{
    /// <summary>
    /// The endpoint is read fresh from the registry on every call. The only state kept between
    /// calls is Status.
    /// </summary>
    public class GraphicsWebClient : IGraphicsWebClient, IPingableService
    {
        /// <summary>
        /// Every support check compares the endpoint's VersionNumber against this one value.
        /// Changing it therefore changes which servers all the methods below accept.
        /// </summary>
        public const string MaxSupportedVersion = "2.0";

        /// <summary>
        /// Created once in the constructor and then mutated by Ping. Every Ping caller gets back
        /// this same instance rather than a new snapshot.
        /// </summary>
        public FeatureStatus Status { get; }
        private readonly IWebClient _webClient;
        private readonly GraphicalDataRegistry _registry;
        private readonly IRegistryService _registryService;
        private readonly IAuthenticator _authenticator;

        public GraphicsWebClient(IAuthenticator authenticator, IRegistryService registryService)
        {
            Status = new FeatureStatus(ServerHealthManager.Features.GraphicalData, false);
            // Built here rather than injected. This one client serves the header, HTML and JSON
            // requests of the instance.
            _webClient = new WebClient.WebClient();
            _registry = new GraphicalDataRegistry();
            _authenticator = authenticator;
            _registryService = registryService;
        }

        /// <summary>
        /// Passes frame 0 to EnsureLoaded rather than the configured frame number. Any exception,
        /// including cancellation or a failed registry load, is swallowed and reported as false.
        /// </summary>
        public async Task<bool> IsSupported(CancellationToken token)
        {
            try
            {
                await _registryService.EnsureLoaded(token, 0);
                var endpoint = _registryService.GraphicalDataEndPoint.Value;
                // This is the same acceptance rule the Get methods apply, so a true result means
                // those methods will not throw NotSupportedException for the version.
                return endpoint != null && endpoint.VersionNumber <= MaxSupportedVersion;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The Authorization value is the authenticator's Key and Value joined by one space: Key K
        /// with Value V gives "K V". The same header shape is built by every Get method in this
        /// class.
        /// </summary>
        public async Task<WebViewSource> GetSymbolSource(string symbol, string branch, CancellationToken token, Color? color = default)
        {
            string url;
            // The frame number goes to EnsureLoaded and is written into every log line of this
            // call.
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endpoint = _registryService.GraphicalDataEndPoint.Value;

            // Log de request
            Net.Shared.Helpers.Messager.LogTrace("[GRAPHICALDATA]", $"[{frame}] GetSymbolSource started. Symbol={symbol}; Branch={branch}; Endpoint={endpoint}...");

            // A null endpoint, or one whose version is above MaxSupportedVersion, falls through to
            // the warning and the exception below. A null endpoint prints as empty text in that
            // warning.
            if (endpoint != null && endpoint.VersionNumber <= MaxSupportedVersion)
            {
                // Obtenemos la dirección del diagrama
                url = _registry.DisplaySymbol(symbol, branch, endpoint.Url, color);

                //Obtenemos las cabeceras de la autenticación.
                var authenticator = await _authenticator.Request(async (b, pair) => await _webClient.GetAuthenticationHeader(url, b, pair, token));

                // Registramos el evento y retornamos
                Net.Shared.Helpers.Messager.LogTrace("[GRAPHICALDATA]", $"[{frame}] GetSymbolSource completed. Symbol={symbol}; Branch={branch}; Url={url}");

                // Añadimos la información en la cabecera para peticiones
                return new SvUrlWebViewSource
                {
                    Url = url,
                    Headers = new System.Collections.Generic.Dictionary<string, string>()
                    {
                        { "Authorization", authenticator.Key + " " + authenticator.Value}
                    }
                };
            }

            // Registro de Error
            Net.Shared.Helpers.Messager.LogWarn("[GRAPHICALDATA]",
                $"[{frame}] GetSymbolSource is not supported {endpoint}");

            // Retornamos el error
            throw new System.NotSupportedException("GraphicalData");
        }

        public async Task<WebViewSource> GetMimicSource(string mimic, string branch, CancellationToken token)
        {
            string url;
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endpoint = _registryService.GraphicalDataEndPoint.Value;

            // Log de Request
            Net.Shared.Helpers.Messager.LogTrace("[GRAPHICALDATA]", $"[{frame}] GetMimicSource started. Mimic={mimic}; Branch={branch}; Endpoint={endpoint}...");

            // A null or empty mimic opens the viewer's Main/Index entry point instead of a named
            // mimic. Otherwise DisplayMimic is used, which writes branch= even when branch is
            // empty.
            if (endpoint != null && endpoint.VersionNumber <= MaxSupportedVersion)
            {

                // Obtenim url del mimic
                url = string.IsNullOrEmpty(mimic) ? _registry.ViewerEntryPoint(endpoint.Url) : _registry.DisplayMimic(mimic, branch, endpoint.Url);

                // Obtenim la Sessió o token per mostrar url
                var authenticator = await _authenticator.Request(async (b, pair) => await _webClient.GetAuthenticationHeader(url, b, pair, token));

                // Retornem l'objecte
                Net.Shared.Helpers.Messager.LogTrace("[GRAPHICALDATA]", $"[{frame}] GetMimicSource completed. Mimic={mimic}; Branch={branch}; Url={url}");
                // No HTML is fetched on this path, so the returned source is not checked for
                // content, unlike GetBranchSource.
                return new SvUrlWebViewSource
                {
                    Url = url,
                    Headers = new System.Collections.Generic.Dictionary<string, string>()
                    {
                        { "Authorization", authenticator.Key + " " + authenticator.Value}
                    }
                };
            }

            // Registro de Error
            Net.Shared.Helpers.Messager.LogWarn("[GRAPHICALDATA]",
                $"[{frame}] GetMimicSource is not supported {endpoint}");

            // Retornamos el error
            throw new System.NotSupportedException("GraphicalData");
        }

        /// <summary>
        /// Always opens the viewer entry point, the same URL that GetMimicSource uses for an empty
        /// mimic name.
        /// </summary>
        public async Task<WebViewSource> GetBrareTro(CancellationToken token)
        {
            string url;
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endpoint = _registryService.GraphicalDataEndPoint.Value;

            // Log de Request
            Net.Shared.Helpers.Messager.LogTrace("[GRAPHICALDATA]", $"[{frame}] GetBrareTro started. Endpoint={endpoint}...");

            if (endpoint != null && endpoint.VersionNumber <= MaxSupportedVersion)
            {

                // Obtenim url del mimic
                url = _registry.ViewerEntryPoint(endpoint.Url);

                // Obtenim la Sessió o token per mostrar url
                var authenticator = await _authenticator.Request(async (b, pair) => await _webClient.GetAuthenticationHeader(url, b, pair, token));

                // Retornem l'objecte
                Net.Shared.Helpers.Messager.LogTrace("[GRAPHICALDATA]", $"[{frame}] GetBrareTro completed. Url={url}");
                return new SvUrlWebViewSource
                {
                    Url = url,
                    Headers = new System.Collections.Generic.Dictionary<string, string>()
                    {
                        { "Authorization", authenticator.Key + " " + authenticator.Value}
                    }
                };
            }

            // Registro de Error
            Net.Shared.Helpers.Messager.LogWarn("[GRAPHICALDATA]",
                $"[{frame}] GetBrareTro is not supported {endpoint}");

            // Retornamos el error
            throw new System.NotSupportedException("GraphicalData");
        }

        public async Task<WebViewSource> GetBranchSource(string branch, CancellationToken token)
        {
            string url;
            var frame = AppConfiguration.Config.GetFrameNumber();
            await _registryService.EnsureLoaded(token, frame);
            var endpoint = _registryService.GraphicalDataEndPoint.Value;

            // Log de request
            Net.Shared.Helpers.Messager.LogTrace("[GRAPHICALDATA]", $"[{frame}] GetBranchSource started. Branch={branch}; Endpoint={endpoint}...");

            // This path makes two authenticated requests. The first gets the header handed to the
            // caller, and the second downloads the page through GetHtml with the same URL and
            // frame.
            if (endpoint != null && endpoint.VersionNumber <= MaxSupportedVersion)
            {
                // Obtenemos la dirección de la pantalla específica de la rama
                url = _registry.DisplayBranch(branch, endpoint.Url);

                //Obtenemos las cabeceras de la autenticación.
                var authenticator = await _authenticator.Request(async (b, pair) => await _webClient.GetAuthenticationHeader(url, b, pair, token));

                // Registramos el evento
                Net.Shared.Helpers.Messager.LogTrace("[GRAPHICALDATA]", $"[{frame}] GetBranchSource completed. Branch={branch}; Url={url}");

                // Verificamos que la página no esté en blanco (el código html se carga de manera dinámica por el lado del servidor)
                var stringHtml = await _authenticator.Request(async (b, pair) => await _webClient.GetHtml(url, b, pair, frame, token));

                // A null or empty body raises WebException("Not found", UnknownError) instead of
                // returning a source. The completion trace above has already been written by this
                // point.
                if (string.IsNullOrEmpty(stringHtml))
                {
                    throw new WebException("Not found", WebExceptionStatus.UnknownError);
                }

                // Añadimos la información en la cabecera para peticiones
                return new SvUrlWebViewSource
                {
                    Url = url,
                    Headers = new System.Collections.Generic.Dictionary<string, string>()
                    {
                        { "Authorization", authenticator.Key + " " + authenticator.Value}
                    }
                };
            }

            // Registro de Error
            Net.Shared.Helpers.Messager.LogWarn("[GRAPHICALDATA]",
                $"[{frame}] GetBranchSource is not supported {endpoint}");

            // Retornamos el error
            throw new System.NotSupportedException("GraphicalData");
        }

        public async Task<FeatureStatus> Ping(CancellationToken token)
        {
            var frame = AppConfiguration.Config.GetFrameNumber();
            // Declared outside the try so the catch can name the endpoint in its debug line. It
            // stays null if EnsureLoaded throws.
            ServiceEndpoint endPoint = null;
            try
            {
                // Clearing Error first means a successful ping leaves no message behind from an
                // earlier failure.
                Status.Error = null;
                await _registryService.EnsureLoaded(token, frame);
                endPoint = _registryService.GraphicalDataEndPoint.Value;
                Net.Shared.Helpers.Messager.LogTrace("[GRAPHICALDATA]", $"[{frame}] Pinging {endPoint}...");
                // Throwing here sends the unsupported case through the same catch as request
                // failures. That leaves Accessible false and Error holding the AppResources
                // not-supported text.
                if (endPoint == null || endPoint.VersionNumber > MaxSupportedVersion)
                {
                    throw new System.Exception(AppResources.ExceptionServiceNotSupported);
                }

                // Requests endpoint.Url + "/GraphicalData/v2/Status", read as a WebClient Result,
                // through the same authenticator wrapper the Get methods use.
                var result = await _authenticator.Request(async (b, header) => await _webClient.GetJson<WebClient.Models.Result>(_registry.PingGraphicalData(endPoint.Url), b, header, frame, token));
                // Only a result code of S_Ok counts as accessible. Any other code gives false, and
                // Error stays null.
                Status.Accessible = result.Code == WebClient.Const.ResultCode.S_Ok;
                Net.Shared.Helpers.Messager.LogTrace("[GRAPHICALDATA]", $"[{frame}] Ping {endPoint} result: Accessible={Status.Accessible}");
            }
            catch (System.Exception e)
            {
                // Any exception, cancellation included, is recorded on Status and not rethrown.
                Status.Error = e.Message;
                Status.Accessible = false;
                Net.Shared.Helpers.Messager.LogDebug("[GRAPHICALDATA]", $"[{frame}] Ping {endPoint} error: {e.Message}");
            }
            finally
            {
                // Loading is cleared on every path. Nothing in this class sets it to true.
                Status.Loading = false;
            }

            return Status;
        }
    }
}
