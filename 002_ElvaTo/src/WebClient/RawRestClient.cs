/*
 * Sends HTTP requests through one shared, lazily created HttpClient, and an async lock lets only
 * one request run at a time. Each RawRequest takes the lock, prepares the client's default headers
 * and builds a request from the given method and URI. It sends the request, returns once headers
 * arrive, and passes the response to a caller-supplied handler before disposing it. RawMethod
 * forwards to the generic RawRequest with no body. Reset disposes the shared client so that the
 * next request creates a fresh one.
 */
using Net.Shared.Helpers;
using Net.Shared.Property;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace ElvaTo.WebClient
{
    /// <summary>
    /// This RESTful does not decide by itself what return type to use.
    /// The caller reads the response through the handler it passes in.
    /// 
    /// Await functions throw any not treated exception, wich shall be catched by the caller.
    /// </summary> 
    public class RawRestClient : Singleton<RawRestClient>, IRawRestClient
    {
        /// <summary>
        /// Serializes every request, because PrepareHttpClient changes DefaultRequestHeaders on the
        /// one shared client.
        /// </summary>
        private readonly AsyncLock mutex = new AsyncLock();

        /// <summary>
        /// Awaiting this yields an IDisposable that releases the lock when disposed, so callers
        /// wrap it in using; ConfigureAwait(false) lets the continuation run without the caller's
        /// synchronization context.
        /// </summary>
        public System.Runtime.CompilerServices.ConfiguredTaskAwaitable<IDisposable> Lock
        {
            get
            {
                return mutex.LockAsync().ConfigureAwait(false);
            }
        }


        
        private readonly IHttpMessageHandlerFactory _handlerFactory;
        private HttpClient _httpClient;
        /// <summary>
        /// ignoreCertificateErrors only matters when the client is first created; later values are
        /// ignored until Reset. Authorization is replaced only when a non-empty value is given, so
        /// an empty value keeps whatever the previous call set.
        /// </summary>
        private HttpClient PrepareHttpClient(bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader)
        {
            if (_httpClient == null)
            {
                Messager.LogTrace("[RAWRESTCLIENT]", "Creating HttpClient");
                // If there is no factory, or it returns no handler, a default HttpClient is used
                // instead.
                var handler = _handlerFactory?.CreateHandler(ignoreCertificateErrors);
                _httpClient = handler != null ? new HttpClient(handler) : new HttpClient();
            }

            if (!String.IsNullOrEmpty(authenticationHeader.Value))
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(authenticationHeader.Key, authenticationHeader.Value);
            }

            // Each Accept header is added only while its list is empty, so repeated calls on the
            // shared client do not append duplicates.
            if (_httpClient.DefaultRequestHeaders.Accept.Count == 0)
            {
                _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            }

            if (_httpClient.DefaultRequestHeaders.AcceptCharset.Count == 0)
            {
                _httpClient.DefaultRequestHeaders.AcceptCharset.Add(new StringWithQualityHeaderValue("UTF-8"));
            }

            if (_httpClient.DefaultRequestHeaders.AcceptLanguage.Count == 0)
            {
                // Taken from the UI culture current on the first call, and kept for the client's
                // lifetime.
                _httpClient.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(CultureInfo.CurrentUICulture.Name));
            }

            return _httpClient;
        }

        /// <summary>
        /// Resolves the handler factory from the kernel; the other constructor takes it directly.
        /// </summary>
        public RawRestClient() : this(Net.Shared.Kernel.Get<IHttpMessageHandlerFactory>(true)) { }

        public RawRestClient(IHttpMessageHandlerFactory handlerFactory)
        {
            _handlerFactory = handlerFactory;
        }

        /// <summary>
        /// Fire the request and return what the response handler produces
        /// </summary>
        /// <param name="methodToEndPoint">What to call, and how to call it</param>
        /// <param name="authenticationHeader">Authentication header's and value</param>
        /// <returns>Result of the response handler</returns>
        public async Task<T> RawRequest<T>(KeyValuePair<HttpMethod, string> methodToEndPoint,
                                                bool ignoreCertificateErrors,
                                                KeyValuePair<string, string> authenticationHeader,
                                                HttpContent body,
                                                Func<HttpResponseMessage, Task<T>> handleResponse,
                                                CancellationToken cancellationToken)
        {
            // Cancellation is checked before and after waiting for the lock, so a request
            // cancelled while queued is never sent.
            cancellationToken.ThrowIfCancellationRequested();
            using (await Lock)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var httpClient = PrepareHttpClient(ignoreCertificateErrors, authenticationHeader);

                // new Uri throws for a relative or malformed address. Disposing the request also
                // disposes the caller's body content.
                using (HttpRequestMessage request = new HttpRequestMessage(methodToEndPoint.Key, new Uri(methodToEndPoint.Value)))
                {
                    if(body != null)
                    {
                        request.Content = body;
                    }

                    // ResponseHeadersRead returns once headers arrive, so the handler reads the
                    // body from the open stream. The response is disposed when the handler's task
                    // completes, so all reading must finish inside it, and the lock stays held
                    // until then.
                    using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                    {
                        return await handleResponse(response).ConfigureAwait(false);
                    }
                }
            }
        }

        public async Task RawRequest(KeyValuePair<HttpMethod, string> methodToEndPoint,
                                    bool ignoreCertificateErrors,
                                    KeyValuePair<string, string> authenticationHeader,
                                    HttpContent body,
                                    Func<HttpResponseMessage, Task> handleResponse,
                                    CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (await Lock)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var httpClient = PrepareHttpClient(ignoreCertificateErrors, authenticationHeader);

                using (HttpRequestMessage request = new HttpRequestMessage(methodToEndPoint.Key, new Uri(methodToEndPoint.Value)))
                {
                    if (body != null)
                    {
                        request.Content = body;
                    }

                    using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                    {
                        // In this overload the handler may be null, in which case the response is
                        // disposed unread.
                        if (handleResponse != null)
                        {
                            await handleResponse(response).ConfigureAwait(false);
                        }
                    }
                }
            }
        }

        public Task<T> RawMethod<T>(
            Func<HttpResponseMessage, Task<T>> handleResponse,
            KeyValuePair<HttpMethod, string> methodToEndPoint,
            bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader,
            CancellationToken cancellationToken)
        {
            // Forwards with a null body, so no content is attached to the request.
            return this.RawRequest(methodToEndPoint, ignoreCertificateErrors, authenticationHeader, null, handleResponse, cancellationToken);
        }

        /// <summary>
        /// Clearing the field makes the next PrepareHttpClient build a new client, which is the
        /// only way a different ignoreCertificateErrors value takes effect.
        /// </summary>
        public void Reset()
        {
            if(_httpClient != null)
            {
                Messager.LogTrace("[RAWRESTCLIENT]", "HttpClient disposed");
                _httpClient.Dispose();
                _httpClient = null;
            }
        }
    }
}
