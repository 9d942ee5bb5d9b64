/*
 * Declares low-level HTTP calls. Each takes the method and endpoint as one KeyValuePair, a
 * certificate-error flag, an authentication header as a name and value pair, and a cancellation
 * token. Each hands the HttpResponseMessage to a callback supplied by the caller.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;

namespace ElvaTo.WebClient
{
    public interface IRawRestClient
    {
        /// <summary>
        /// T is whatever handleResponse produces; the body is passed in as an HttpContent.
        /// </summary>
        Task<T> RawRequest<T>(
            KeyValuePair<HttpMethod, string> methodToEndPoint,
            bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeaderToValue,
            HttpContent body,
            Func<HttpResponseMessage, Task<T>> handleResponse,
            CancellationToken cancellationToken);

        Task RawRequest(
            KeyValuePair<HttpMethod, string> methodToEndPoint,
            bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeaderToValue,
            HttpContent body,
            Func<HttpResponseMessage, Task> handleResponse,
            CancellationToken cancellationToken);

        /// <summary>
        /// RawMethod takes no body and lists handleResponse first, unlike both RawRequest
        /// overloads.
        /// </summary>
        Task<T> RawMethod<T>(
            Func<HttpResponseMessage, Task<T>> handleResponse,
            KeyValuePair<HttpMethod, string> methodToEndPoint,
            bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader,
            CancellationToken cancellationToken);

        void Reset();
    }
}
