/*
 * Declares HTTP operations keyed by an endpoint string. Each also takes a certificate-error flag,
 * an authentication header as a name and value pair, and a cancellation token. Every method except
 * GetAuthenticationHeader also takes an int frame. PostJson, Post, PutJson, Put and Delete each
 * come in two forms: one returns Task<T> and the other a plain Task.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;

namespace ElvaTo.WebClient
{
    public interface IWebClient
    {
        /// <summary>
        /// Gets the authentication header
        /// </summary>
        Task<KeyValuePair<string, string>> GetAuthenticationHeader(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, CancellationToken token);

        /// <summary>
        /// Gets the html content node into the given frame
        /// </summary>
        Task<string> GetHtml(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, int frame, CancellationToken token);

        /// <summary>
        /// The caller picks the result type through the type argument T.
        /// </summary>
        Task<T> GetJson<T>(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, int frame, CancellationToken token);

        /// <summary>
        /// GetFile takes an expectedType string and returns a string. Progress is reported as a
        /// double, and the progress parameter is required here, not optional.
        /// </summary>
        Task<string> GetFile(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, string expectedType, IProgress<double> progress, int frame, CancellationToken token);

        /// <summary>
        /// GetBytes has the same progress and frame parameters as GetFile, but takes no
        /// expectedType and returns a byte array.
        /// </summary>
        Task<byte[]> GetBytes(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, IProgress<double> progress, int frame, CancellationToken token);

        /// <summary>
        /// The Json variants take the body as a plain object, while Post and Put take a
        /// Func&lt;HttpContent&gt; instead.
        /// </summary>
        Task<T> PostJson<T>(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, object bodyObject, int frame, CancellationToken token);

        Task PostJson(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, object bodyObject, int frame, CancellationToken token);

        /// <summary>
        /// bodyFactory is a delegate, so the HttpContent is created when the implementation invokes
        /// it, not when Post is called.
        /// </summary>
        Task<T> Post<T>(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, Func<HttpContent> bodyFactory, int frame, CancellationToken token);

        Task Post(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, Func<HttpContent> bodyFactory, int frame, CancellationToken token);

        /// <summary>
        /// SilentPostJson has the same parameters as the non-generic PostJson and also returns a
        /// plain Task.
        /// </summary>
        Task SilentPostJson(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, object bodyObject, int frame, CancellationToken token);

        /// <summary>
        /// Upload takes the file as a path with a separate long length and a descriptor object, and
        /// reports progress as a double.
        /// </summary>
        Task Upload(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, object descriptor, string filePath, long length, IProgress<double> progress, int frame, CancellationToken token);

        /// <summary>
        /// PutJson mirrors PostJson's parameters, with a generic and a non-generic form.
        /// </summary>
        Task<T> PutJson<T>(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, object bodyObject, int frame, CancellationToken token);

        Task PutJson(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, object bodyObject, int frame, CancellationToken token);

        Task<T> Put<T>(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, Func<HttpContent> bodyFactory, int frame, CancellationToken token);

        Task Put(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, Func<HttpContent> bodyFactory, int frame, CancellationToken token);

        /// <summary>
        /// Neither Delete form takes a body parameter.
        /// </summary>
        Task<T> Delete<T>(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, int frame, CancellationToken token);

        Task Delete(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader, int frame, CancellationToken token);
    }
}
