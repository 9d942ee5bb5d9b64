/*
 * Sends the app's HTTP requests and turns each response into a result or an exception. Each public
 * request method writes a trace line tagged with the caller's frame number, pairs the HTTP method
 * with the endpoint, and chooses a response parser. It passes these through the private Request
 * helpers to the IRawRestClient, which calls that parser with the HttpResponseMessage. The static
 * parsers read the body and map status codes and error bodies to SvUnauthorizedException, BrareTec
 * or AggregateBrareTec, or return null or default when an error body reports Result 1. Upload does
 * not use the raw client; it goes through an IFileUploader found through DependencyService.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Models;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using Newtonsoft.Json;
using ElvaTo.Exceptions;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.Resources;
using ElvaTo.WebClient.Const;
using ElvaTo.WebClient.Models;
using Xamarin.Forms;
using Misc = Net.Shared.Helpers.Misc;

#endregion

namespace ElvaTo.WebClient
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class WebClient : IWebClient
    {
        /// <summary>
        /// Carries every request except Upload. It is set once in a constructor and never replaced,
        /// so all calls on one instance share it.
        /// </summary>
        private readonly IRawRestClient _rawRestClient;
        /// <summary>
        /// Builds its own RawRestClient. The other constructor takes the raw client from outside.
        /// </summary>
        public WebClient() : this(new RawRestClient())
        {

        }

        public WebClient(IRawRestClient rawRestClient)
        {
            // Stored as given, with no null check, so a null here only shows up when the first
            // request runs.
            _rawRestClient = rawRestClient;
        }

        #region Base Requests

        /// <summary>
        /// Shared path for handlers that produce a value. The body is created here by calling
        /// bodyFactory once per request, and everything is handed to RawRequest together with the
        /// handler that turns the response into T.
        /// </summary>
        private async Task<T> Request<T>(KeyValuePair<HttpMethod, string> methodToEndPoint,
            Func<HttpResponseMessage, Task<T>> handleResponse, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, Func<HttpContent> bodyFactory, CancellationToken token)
        {
            HttpContent body = null;
            // A null factory means no body. The GET and DELETE methods below always pass null.
            if (bodyFactory != null)
            {
                body = bodyFactory.Invoke();
            }

            // RawRequest takes its arguments in a different order from this method: certificate
            // flag, header, body, then handler and token.
            return await _rawRestClient.RawRequest(methodToEndPoint, ignoreCertificateErrors, authenticationHeader, body,
                handleResponse, token);
        }

        /// <summary>
        /// Same as the generic overload, for handlers that return no value. It returns RawRequest's
        /// task directly instead of awaiting it.
        /// </summary>
        private Task Request(KeyValuePair<HttpMethod, string> methodToEndPoint,
            Func<HttpResponseMessage, Task> handleResponse, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, Func<HttpContent> bodyFactory, CancellationToken token)
        {
            HttpContent body = null;
            if (bodyFactory != null)
            {
                body = bodyFactory.Invoke();
            }

            return _rawRestClient.RawRequest(methodToEndPoint, ignoreCertificateErrors, authenticationHeader, body,
                handleResponse, token);
        }

        #endregion

        #region Interface Implimentation

        /// <summary>
        /// The second trace line is written only if UploadFile completes without throwing. Only the
        /// header's value, not its name, is passed to the uploader.
        /// </summary>
        public async Task Upload(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, object descriptor, string filePath, long length,
            IProgress<double> progress, int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] Uploading file... {filePath}");

            // The uploader is looked up through DependencyService on every call. When Get returns
            // null, NotImplementedException is thrown with the interface name as its message,
            // before anything is sent.
            var dependency = DependencyService.Get<IFileUploader>();
            if (dependency == null)
                throw new NotImplementedException(nameof(IFileUploader));

            await dependency.UploadFile(ignoreCertificateErrors, authenticationHeader.Value, endPoint, descriptor,
                filePath, length, progress, token);

            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] File uploaded: {filePath}");
        }

        /// <summary>
        /// Makes no network call. A header with a non-empty value is returned unchanged as a
        /// completed task; for example, a value of "Bearer abc" comes back as "Bearer abc".
        /// </summary>
        public Task<KeyValuePair<string, string>> GetAuthenticationHeader(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, CancellationToken token)
        {
            // The method is not async, so a null or empty value throws at the call itself rather
            // than through a faulted task.
            if (string.IsNullOrEmpty(authenticationHeader.Value))
            {
                // return unauthorized. Defer login until request is handled.
                throw new SvUnauthorizedException("No token");
            }

            return Task.FromResult(authenticationHeader);
        }

        /// <summary>
        /// Sends a GET and returns the body text through HtmlResponse, which throws for any status
        /// that is not a success.
        /// </summary>
        public async Task<string> GetHtml(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] GetHtml... {endPoint}");

            return await Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Get, endPoint),
                x => { return HtmlResponse(x, frame); }, ignoreCertificateErrors, authenticationHeader,
                null, token);
        }

        /// <summary>
        /// Sends a GET and parses the reply with JsonResponse&lt;T&gt;. The result can be
        /// default(T), for example when the server answers with an error body whose Result is 1.
        /// </summary>
        public Task<T> GetJson<T>(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] GetJson... {endPoint}");

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Get, endPoint),
                x => { return JsonResponse<T>(x, frame); }, ignoreCertificateErrors, authenticationHeader,
                null, token);
        }

        /// <summary>
        /// Sends a GET and reads the reply into a byte array with BytesResponse, which reports
        /// progress in chunks only when a progress sink is given.
        /// </summary>
        public Task<byte[]> GetBytes(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, IProgress<double> progress, int frame,
            CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] GetBytes... {endPoint}");

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Get, endPoint),
                q => { return BytesResponse(q, progress, frame); }, ignoreCertificateErrors, authenticationHeader, null,
                token);
        }

        /// <summary>
        /// Sends a GET and saves the reply to a downloads file with FileResponse. Only the path is
        /// returned. When FileResponse returns null for an error body with Result 1, the ?. turns
        /// that into a null path instead of throwing.
        /// </summary>
        public async Task<string> GetFile(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, string expectedType, IProgress<double> progress,
            int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] GetFile... {endPoint}");

            return (await Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Get, endPoint),
                q => { return FileResponse(q, expectedType, progress, frame, token); }, ignoreCertificateErrors,
                authenticationHeader, null, token))?.FilePath;
        }

        /// <summary>
        /// Sends a POST whose body the caller builds through bodyFactory, for example from
        /// SerializeForm or SerializeMultipart, and parses the JSON reply into T.
        /// </summary>
        public Task<T> Post<T>(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, Func<HttpContent> bodyFactory, int frame,
            CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] Post... {endPoint}");

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Post, endPoint),
                x => { return JsonResponse<T>(x, frame); }, ignoreCertificateErrors, authenticationHeader, bodyFactory,
                token);
        }

        /// <summary>
        /// Sends a POST whose reply goes to the non-generic JsonResponse, which only checks for
        /// errors and yields no value.
        /// </summary>
        public Task Post(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader,
            Func<HttpContent> bodyFactory, int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] Post... {endPoint}");

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Post, endPoint),
                x => { return JsonResponse(x, frame); }, ignoreCertificateErrors, authenticationHeader, bodyFactory,
                token);
        }

        /// <summary>
        /// Sends a POST with the object as a JSON body. The object is serialized once, up front.
        /// The factory then wraps that same string in a new StringContent each time it is called.
        /// </summary>
        public Task<T> PostJson<T>(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, object bodyObject, int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] PostJson... {endPoint}");

            // A null object or an empty string becomes an empty body, which is still sent with the
            // application/json content type.
            var data = SerializeBodyObject(bodyObject);

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Post, endPoint),
                x => { return JsonResponse<T>(x, frame); },
                ignoreCertificateErrors,
                authenticationHeader,
                () => { return new StringContent(data, Encoding.UTF8, "application/json"); }, token);
        }

        /// <summary>
        /// Same body handling as PostJson&lt;T&gt;. The reply is only checked for errors.
        /// </summary>
        public Task PostJson(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, object bodyObject, int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] PostJson... {endPoint}");

            var data = SerializeBodyObject(bodyObject);

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Post, endPoint),
                x => { return JsonResponse(x, frame); },
                ignoreCertificateErrors,
                authenticationHeader,
                () => { return new StringContent(data, Encoding.UTF8, "application/json"); }, token);
        }

        /// <summary>
        /// Builds the same JSON body as PostJson but passes null as the response handler, so no
        /// JsonResponse mapping is applied to this reply here.
        /// </summary>
        public Task SilentPostJson(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, object bodyObject, int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] SilentPostJson... {endPoint}");

            var data = SerializeBodyObject(bodyObject);

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Post, endPoint),
                null,
                ignoreCertificateErrors,
                authenticationHeader,
                () => { return new StringContent(data, Encoding.UTF8, "application/json"); }, token);
        }

        /// <summary>
        /// PUT form of PostJson&lt;T&gt;: the object is serialized once, wrapped in a new
        /// StringContent on each factory call, and the reply is parsed into T.
        /// </summary>
        public Task<T> PutJson<T>(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, object bodyObject, int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] PutJson... {endPoint}");

            var data = SerializeBodyObject(bodyObject);

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Put, endPoint),
                x => { return JsonResponse<T>(x, frame); }, ignoreCertificateErrors, authenticationHeader,
                () => { return new StringContent(data, Encoding.UTF8, "application/json"); }, token);
        }

        /// <summary>
        /// Sends a PUT with a JSON body. The reply is only checked for errors.
        /// </summary>
        public Task PutJson(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, object bodyObject, int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] PutJson... {endPoint}");

            var data = SerializeBodyObject(bodyObject);

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Put, endPoint),
                x => { return JsonResponse(x, frame); }, ignoreCertificateErrors, authenticationHeader,
                () => { return new StringContent(data, Encoding.UTF8, "application/json"); }, token);
        }

        /// <summary>
        /// Sends a PUT with a body the caller builds through bodyFactory. The JSON reply is parsed
        /// into T.
        /// </summary>
        public Task<T> Put<T>(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, Func<HttpContent> bodyFactory, int frame,
            CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] Put... {endPoint}");

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Put, endPoint),
                x => { return JsonResponse<T>(x, frame); }, ignoreCertificateErrors, authenticationHeader, bodyFactory,
                token);
        }

        /// <summary>
        /// Sends a PUT with a body the caller builds. The reply is only checked for errors.
        /// </summary>
        public Task Put(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader,
            Func<HttpContent> bodyFactory, int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] Put... {endPoint}");

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Put, endPoint),
                x => { return JsonResponse(x, frame); }, ignoreCertificateErrors, authenticationHeader, bodyFactory,
                token);
        }

        /// <summary>
        /// Sends a DELETE with no body. The reply is parsed into T, with the same error mapping as
        /// the other JSON calls.
        /// </summary>
        public Task<T> Delete<T>(string endPoint, bool ignoreCertificateErrors,
            KeyValuePair<string, string> authenticationHeader, int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] Delete... {endPoint}");

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Delete, endPoint),
                x => { return JsonResponse<T>(x, frame); }, ignoreCertificateErrors, authenticationHeader, null, token);
        }

        /// <summary>
        /// Sends a DELETE with no body. The reply is only checked for errors.
        /// </summary>
        public Task Delete(string endPoint, bool ignoreCertificateErrors, KeyValuePair<string, string> authenticationHeader,
            int frame, CancellationToken token)
        {
            Messager.LogTrace("[WEBCLIENT]", $"[{frame}] Delete... {endPoint}");

            return Request(
                new KeyValuePair<HttpMethod, string>(HttpMethod.Delete, endPoint),
                x => { return JsonResponse(x, frame); }, ignoreCertificateErrors, authenticationHeader, null, token);
        }

        #endregion

        #region Content Serialization

        /// <summary>
        /// Returns "" for null or an empty string. Any other value goes through JsonConvert,
        /// including a non-empty string: the string abc becomes "abc" with the quotes.
        /// </summary>
        public static string SerializeBodyObject(object data)
        {
            if (data == null || (data is string text && text.Length == 0))
                return string.Empty;

            var json = JsonConvert.SerializeObject(data);
            return json;
        }

        /// <summary>
        /// Unlike SerializeBodyObject, null is not treated specially here; JsonConvert writes it as
        /// the text null.
        /// </summary>
        public static HttpContent SerializeJson(object data)
        {
            return new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Joins the parts with &amp; and encodes nothing itself, so each part is sent exactly as
        /// given; for example, "a=1" and "b=2" give "a=1&amp;b=2". A null array gives an empty
        /// body.
        /// </summary>
        public static HttpContent SerializeForm(params string[] data)
        {
            return new StringContent(data == null ? string.Empty : string.Join("&", data), Encoding.UTF8,
                "application/x-www-form-urlencoded");
        }

        /// <summary>
        /// Only the values are URL-encoded; keys are used as given. For example, key q with value
        /// "a b" gives "q=a+b". A null dictionary gives an empty string.
        /// </summary>
        public static string FormUrlEncodedString(Dictionary<string, string> args)
        {
            return string.Join("&", args?.Select(v => v.Key + "=" + WebUtility.UrlEncode(v.Value)) ?? new string[0]);
        }

        /// <summary>
        ///     https://stackoverflow.com/questions/17743623/using-multipartformdatacontent-to-pass-file-and-json-to-a-web-api-application
        /// </summary>
        public static HttpContent SerializeMultipart(object data, string fileName, Stream stream)
        {
            // The JSON part is added first and the file part second, so they go out in that order.
            var multipartContent = new MultipartFormDataContent();

            multipartContent.Add(SerializeJson(data));

            var streamContent = new StreamContent(stream);
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // stream.Length is read here, so the stream must support Length or this line throws.
            // StreamContent reads the stream only when the content is sent, and disposing the
            // returned content also disposes the stream.
            streamContent.Headers.ContentLength = stream.Length;
            // The file part always uses the form name "file" and the fixed file name
            // "mystream.dat".
            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "file",
                FileName = "mystream.dat"
            };

            multipartContent.Add(streamContent);

            return multipartContent;
        }

        #endregion

        #region Response Parsing

        /// <summary>
        /// Extracts the &lt;title&gt; of an HTML error page for the exception message. When the
        /// page has no complete title, this method throws the exception itself instead of returning
        /// it, so callers that write "throw TryParseAsHtml(...)" still end up raising an
        /// BrareTec.
        /// </summary>
        private static BrareTec TryParseAsHtml(string json, HttpResponseMessage response, Exception ex)
        {
            // Only bodies that start with an HTML doctype, matched ignoring case, are searched for
            // a title. Anything else, such as JSON that failed to parse, gets the generic
            // connection message at the end.
            if (json.StartsWith("<!DOCTYPE HTML", StringComparison.CurrentCultureIgnoreCase))
            {
                var startIndex = json.IndexOf("<title>", StringComparison.CurrentCultureIgnoreCase);

                // No opening title tag at all: the method throws here instead of returning.
                if (startIndex < 0)
                    throw new BrareTec("Error: " + response.ReasonPhrase, ex);

                // Moves past the opening tag so the substring starts at the title text.
                startIndex += "<title>".Length;

                var endIndex = json.IndexOf("</title>", startIndex, StringComparison.CurrentCultureIgnoreCase);

                // The reason phrase is compared ignoring case. The toast is shown before the
                // closing tag is checked, so it appears even when the title turns out to be
                // incomplete.
                if (response.ReasonPhrase.Equals("Method not Allowed", StringComparison.OrdinalIgnoreCase))
                {
                    //this server is vanilla and doesn't accept upload requests
                    Messager.Toast("Please uninstall WebDAV from Server.");
                }

                if (endIndex < 0)
                    throw new BrareTec("Error: " + response.ReasonPhrase, ex);

                // For a page containing "<title>404 - File not found</title>" with reason phrase
                // "Not Found", the message is "404 - File not found: Not Found".
                return new BrareTec(json.Substring(startIndex, endIndex - startIndex) + ": " + response.ReasonPhrase,
                    ex);
            }

            return new BrareTec("Error: Response not OK. Check your connection input.", ex);
        }

        /// <summary>
        /// On success, streams the body into a new downloads file and returns a temporary
        /// MediaFile. On 401 it throws SvUnauthorizedException. Otherwise it reads the body as an
        /// ErrorModel and either returns null (empty Error and Result 1) or throws. Progress starts
        /// at 0.1, and the finally block reports 1 even when the method throws.
        /// </summary>
        public static async Task<MediaFile> FileResponse(HttpResponseMessage response, string expectedType,
            IProgress<double> progress, int frame, CancellationToken token)
        {
            // Declared outside the try so the JSON catch blocks can pass the raw error body to
            // TryParseAsHtml.
            var json = string.Empty;

            try
            {
                if (response.IsSuccessStatusCode)
                {
                    progress?.Report(0.1);

                    // Nullable: it is null when the response has no Content-Length, and it is
                    // passed on to WriteFileAsync either way.
                    var length = response.Content.Headers.ContentLength;

                    using (var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        // A missing Content-Type throws here and ends up in the general catch as
                        // BrareTec with the reason phrase.
                        var mediaType = response.Content.Headers.ContentType.MediaType.ToLowerInvariant();

                        // Matched with EndsWith on the lowercased type. A type not listed falls
                        // back to expectedType; for example, image/jpeg does not end with
                        // image/jpg, so it takes expectedType.
                        var extention = mediaType.EndsWith("audio/x-aac") ? ".aac"
                            : mediaType.EndsWith("audio/x-wav") ? ".wav"
                            : mediaType.EndsWith("video/3gpp") ? ".3gp"
                            : mediaType.EndsWith("text/plain") ? "text"
                            : mediaType.EndsWith("image/png") ? ".png"
                            : mediaType.EndsWith("image/jpg") ? ".jpg"
                            : expectedType;

                        // Looked up on every call. The path is generated from the chosen extension
                        // in the Downloads file nature.
                        var fileService = Kernel.Get<IFileService>(true);

                        var path = fileService.GenerateFilePath(extention, FileNature.Downloads);

                        Messager.LogTrace("[WEBCLIENT]", $"[{frame}] FileResponse received: {path}");

                        // Runs inside the using, so the content stream stays open until the write
                        // finishes. Progress and cancellation are handed to the file service.
                        await fileService.WriteFileAsync(contentStream, length, path, progress, token);

                        // Every downloaded file is marked Temporary. Its media type is derived
                        // from the same extension used for the path.
                        return new MediaFile
                        {
                            Extension = extention,
                            FilePath = path,
                            Type = Extensions.ToMediaType(extention),
                            Temporary = true
                        };
                    }
                }

                // Reached only for statuses that are not a success.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new SvUnauthorizedException();
                }

                //else get error contents
                json = await response.Content.ReadAsStringAsync();

                // A body that is not JSON, such as an HTML error page, throws JsonReaderException
                // here. The catch below turns it into a message built by TryParseAsHtml.
                var model = JsonConvert.DeserializeObject<ErrorModel>(json);

                // An error body with empty Error and Result 1 is not treated as a failure: null is
                // returned, and GetFile then yields a null path.
                if (model != null && string.IsNullOrEmpty(model.Error) && model.Result == 1) //caught to retry?
                    return null;

                // Also reached when model is null, for example when the body is empty or the
                // literal null; BrareTec then receives a null model.
                throw new BrareTec(model);
            }
            catch (SvUnauthorizedException)
            {
                // Exceptions that are already mapped pass through unchanged, so the general catch
                // below does not wrap them a second time.
                throw;
            }
            catch (BrareTec)
            {
                throw;
            }
            catch (JsonSerializationException exception)
            {
                throw TryParseAsHtml(json, response, exception);
            }
            catch (JsonReaderException exception)
            {
                throw TryParseAsHtml(json, response, exception);
            }
            catch (Exception exception)
            {
                // Anything else, including stream, file or cancellation failures, is wrapped with
                // the reason phrase and the original exception as its inner exception.
                throw new BrareTec("Error: " + response.ReasonPhrase, exception);
            }
            finally
            {
                progress?.Report(1);
            }
        }

        /// <summary>
        /// On success, reads the whole body into memory. It reads in 8192-byte chunks with progress
        /// when a sink is given and the stream length is positive, and in one ReadAsByteArrayAsync
        /// call otherwise. A failure while reading is logged and swallowed, and control falls
        /// through to the status checks as if the response had failed.
        /// </summary>
        public static async Task<byte[]> BytesResponse(HttpResponseMessage response, IProgress<double> progress,
            int frame)
        {
            var json = string.Empty;

            try
            {
                if (response != null && response.IsSuccessStatusCode)
                {
                    try
                    {
                        if (progress != null && response.Content != null)
                        {
                            using (var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                            {
                                // A stream that cannot report Length throws here. That lands in
                                // the inner catch, is logged as a warning, and the method moves on
                                // to the checks below.
                                var length = contentStream.Length;

                                if (length > 0)
                                {
                                    var buffer = new byte[8192];

                                    var resultList = new List<byte>();

                                    var totalRead = 0;

                                    int read;

                                    while ((read = await contentStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                                    {
                                        // Only the bytes actually read are copied; Take(read)
                                        // drops the stale tail of the buffer left over from
                                        // earlier reads.
                                        resultList.AddRange(buffer.Take(read));

                                        totalRead += read;

                                        // With length 20000 and full reads, the reports are
                                        // 8192/20000 = 0.4096, then 16384/20000 = 0.8192, then 1.0
                                        // after the last 3616 bytes.
                                        progress.PostReport((double)totalRead / length);
                                    }

                                    // A final 1 is posted after the loop whatever total was
                                    // reached.
                                    progress.PostReport(1);

                                    Messager.LogTrace("[WEBCLIENT]",
                                        $"[{frame}] BytesResponse received: {resultList.Count} bytes");

                                    return resultList.ToArray();
                                }
                            }
                        }

                        // Reached when there is no progress sink, no content, or a zero length.
                        // The chunked path returns before this line, so the body is never read
                        // twice on success.
                        var result = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

                        progress?.PostReport(1);

                        Messager.LogTrace("[WEBCLIENT]", $"[{frame}] BytesResponse received: {result.Length} bytes");

                        return result;
                    }
                    catch (Exception ex)
                    {
                        // Swallowed. For a success status the code below reads the body again as
                        // text and treats it as an error body.
                        Messager.LogWarn("[WEBCLIENT]", $"[{frame}] BytesResponse error: {ex.Message}");
                    }
                }

                // 401 maps to SvUnauthorizedException before the body is read.
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new SvUnauthorizedException();

                //this could be an exception response (HTTP 500). Use the existing code to deserialize.
                json = await response.Content.ReadAsStringAsync();

                Messager.LogWarn("[WEBCLIENT]", $"[{frame}] BytesResponse error json: {json}");

                // An empty or whitespace error body returns null instead of throwing.
                if (string.IsNullOrWhiteSpace(json))
                    return null;

                var model = JsonConvert.DeserializeObject<ErrorModel>(json);

                // Same rule as FileResponse: an empty Error with Result 1 returns null, and every
                // other model, null included, throws.
                if (model != null && string.IsNullOrEmpty(model.Error) && model.Result == 1) //caught to retry?
                    return null;

                throw new BrareTec(model);
            }
            catch (SvUnauthorizedException)
            {
                throw;
            }
            catch (BrareTec)
            {
                throw;
            }
            catch (JsonSerializationException exception)
            {
                throw TryParseAsHtml(json, response, exception);
            }
            catch (JsonReaderException exception)
            {
                throw TryParseAsHtml(json, response, exception);
            }
            catch (Exception exception)
            {
                // Unknown failures are logged as errors before being wrapped with the reason
                // phrase.
                Messager.LogError("[WEBCLIENT]", exception, $"[{frame}] BytesResponse unknown error");

                throw new BrareTec("Error: " + response.ReasonPhrase, exception);
            }
        }

        /// <summary>
        /// Reads the body as text first. For a success status it checks for embedded error models
        /// before deserializing into T. Other statuses are mapped in a fixed order: 401/403, then
        /// 404, then an ErrorModel parse with special cases for 500 and 400, then a fallback based
        /// on Result. Every thrown exception passes through the typed catches below for logging.
        /// </summary>
        public static async Task<T> JsonResponse<T>(HttpResponseMessage response, int frame = 0)
        {
            var json = string.Empty;

            try
            {
                json = await response.Content.ReadAsStringAsync();

                // A body containing a quoted refresh_token or access_token key is replaced by a
                // placeholder in the log lines that show the body, including the deserialization
                // error below.
                var logResult = json != null && (json.Contains("\"refresh_token\"") || json.Contains("\"access_token\""))
                    ? "[tokens were hidden]"
                    : json;

                LogResponse(logResult, response, frame);

                if (response.IsSuccessStatusCode)
                {
                    ErrorModel model = null;
                    ErrorModel[] models = null;

                    // Error models are parsed only when the lowercased body contains a quoted
                    // "code" key, so ordinary payloads skip this. Each parse may fail silently,
                    // because an object body will not parse as an array and an array will not
                    // parse as an object.
                    if (!string.IsNullOrWhiteSpace(json) && json.ToLower().Contains("\"code\""))
                    {
                        try
                        {
                            model = JsonConvert.DeserializeObject<ErrorModel>(json);
                        }
                        catch
                        {
                            //ignored
                        }

                        try
                        {
                            models = JsonConvert.DeserializeObject<ErrorModel[]>(json);
                        }
                        catch
                        {
                            //ignored
                        }
                    }

                    // A success status can still fail: a single error model whose Result is not 1
                    // throws.
                    if (model != null && model.Result != 1)
                        throw new BrareTec(model);

                    if (models != null && models.Length > 0)
                    {
                        // Only an array where some entry is not 1 throws, and the whole array goes
                        // into one AggregateBrareTec so every server error reaches the caller.
                        if (models.Any(x => x.Result != 1))
                            throw new AggregateBrareTec(models);
                    }

                    // Only JsonSerializationException is caught here. A JsonReaderException from
                    // malformed text goes to the outer catch and TryParseAsHtml. After a caught
                    // failure, control falls to the checks below and ends in the ErrorModel parse
                    // and the Result fallback.
                    try
                    {
                        return JsonConvert.DeserializeObject<T>(json);
                    }
                    catch (JsonSerializationException exception)
                    {
                        //Unhandled cast
                        Messager.LogError("[WEBCLIENT]",
                            $"[{frame}] JsonResponse error: cannot deserialize '{logResult}' to {typeof(T)}: {exception.Message}. (Request uri: {response.RequestMessage?.RequestUri})");
                    }
                }

                // The 401 and 403 bodies are checked for licence and rights markers before the
                // generic unauthorized path, so those cases reach the caller as an BrareTec
                // with their own Result instead of triggering a login.
                if (response.StatusCode == HttpStatusCode.Unauthorized ||
                    response.StatusCode == HttpStatusCode.Forbidden)
                {
                    // Plain substring tests on the raw body. The licence check runs first, so a
                    // body that contains both markers reports the licence error.
                    if (json.Contains("BadLicenseError"))
                    {
                        throw new BrareTec(response.StatusCode, AppResources.ExceptionBadLicenseError)
                        {
                            Result = ResultCode.E_LicenseError
                        };
                    }

                    if (json.Contains("\"E_InsufficientRights\""))
                    {
                        throw new BrareTec(response.StatusCode, AppResources.ExceptionInsufficientRights)
                        {
                            Result = ResultCode.E_InsufficientRights
                        };
                    }

                    // Any other 401 or 403 is treated as an unauthorized session.
                    throw new SvUnauthorizedException();
                }

                // 404 throws without reading the body as an ErrorModel.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new BrareTec(response.StatusCode, AppResources.LabelResourceNotFound)
                    {
                        Result = ResultCode.E_Fail
                    };
                }

                // Reached for the remaining failure statuses and for success bodies that did not
                // deserialize into T. A body that is not JSON throws JsonReaderException here and
                // is handled by TryParseAsHtml.
                var errorModel = JsonConvert.DeserializeObject<ErrorModel>(json);

                Messager.LogWarn("[WEBCLIENT]", $"[{frame}] {errorModel}");

                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    // On a 500, this marker maps to the insufficient-rights message and code.
                    if (json.Contains("\"E_IncompleteOperation\""))
                    {
                        throw new BrareTec(response.StatusCode, AppResources.ExceptionInsufficientRights)
                        {
                            Result = ResultCode.E_InsufficientRights
                        };
                    }

                    // Each helper either throws a mapped BrareTec or returns. The generic
                    // not-accessible error below is thrown only when neither helper matched.
                    TryHandleInteropErrors(errorModel, json, response);

                    TryHandleIISErrors(json, response);

                    throw new BrareTec(response.StatusCode, AppResources.ExceptionSvNotAccessible)
                    {
                        Result = ResultCode.E_SvNotAccessible
                    };
                }

                if (response.StatusCode == HttpStatusCode.BadRequest && errorModel?.Message != null)
                {
                    // invalid_grant anywhere in the message is reported as unauthorized, with the
                    // localized invalid-grant text.
                    if (errorModel.Message.Contains("invalid_grant"))
                        throw new SvUnauthorizedException(AppResources.ExceptionInvalidGrant);

                    if (errorModel.Message.Contains("SV_NotAccessible"))
                    {
                        throw new BrareTec(response.StatusCode, AppResources.ExceptionSvNotAccessible)
                        {
                            Result = ResultCode.E_SvNotAccessible
                        };
                    }
                }

                // Result 1 returns default(T) without throwing whatever the status; for example, a
                // 400 whose message has neither marker but whose Result is 1 ends here.
                if (errorModel != null && errorModel.Result == 1) //caught to retry?
                    return default(T);

                if (errorModel != null && errorModel.Result != 1)
                    throw new BrareTec(errorModel);

                // A null errorModel, from an empty body or the literal null, also yields
                // default(T).
                return default(T);
            }
            catch (TaskCanceledException)
            {
                // Cancellation is logged at trace level and rethrown unchanged.
                Messager.LogTrace("[WEBCLIENT]",
                    $"[{frame}] JsonResponse error: request cancelled. (Request uri: {response.RequestMessage?.RequestUri})");
                throw;
            }
            catch (SvUnauthorizedException exception)
            {
                Messager.LogDebug("[WEBCLIENT]",
                    $"[{frame}] JsonResponse error: Unauthorized. (Request uri: {response.RequestMessage?.RequestUri})");

                // A new SvUnauthorizedException carrying only the message is thrown, so the stack
                // trace of the caught one is not carried over.
                throw new SvUnauthorizedException(exception.Message);
            }
            catch (BrareTec exception)
            {
                Messager.LogDebug("[WEBCLIENT]",
                    $"[{frame}] JsonResponse server error: {exception.Result}, {exception.Message} | {exception.StackTrace}. (Request uri: {response.RequestMessage?.RequestUri})");

                throw;
            }
            catch (AggregateBrareTec exception)
            {
                // The descriptions of all error models are joined for the log. A null ErrorModels
                // list logs an empty string.
                var errors = exception.ErrorModels?.Select(x => x.Description) ?? Enumerable.Empty<string>();

                var errorsString = string.Join(", ", errors);

                Messager.LogDebug("[WEBCLIENT]",
                    $"[{frame}] JsonResponse server error: {errorsString} | {exception.StackTrace}. (Request uri: {response.RequestMessage?.RequestUri})");

                throw;
            }
            catch (JsonSerializationException exception)
            {
                // JSON that failed to parse in the error path. TryParseAsHtml returns or throws a
                // BrareTec built from an HTML title or the generic message.
                throw TryParseAsHtml(json, response, exception);
            }
            catch (JsonReaderException exception)
            {
                throw TryParseAsHtml(json, response, exception);
            }
            catch (Exception exception)
            {
                Messager.LogError("[WEBCLIENT]",
                    $"[{frame}] JsonResponse unknown error: {exception.Message} | {exception.StackTrace}. (Request uri: {response.RequestMessage?.RequestUri})");

                throw new BrareTec("Error: " + response.ReasonPhrase, exception);
            }
        }

        /// <summary>
        /// Checks the status and body and returns nothing on success. Unlike the generic version,
        /// 401 is handled before any body parsing and 403 has no special case. A body with a "code"
        /// key is also parsed without a local try, so malformed text goes straight to
        /// TryParseAsHtml.
        /// </summary>
        public static async Task JsonResponse(HttpResponseMessage response, int frame = 0)
        {
            var json = string.Empty;

            try
            {
                json = await response.Content.ReadAsStringAsync();

                LogResponse(json, response, frame);

                // The body is already logged at this point, so a 401 still leaves its body in the
                // trace.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new SvUnauthorizedException();

                ErrorModel model = null;

                // Parsed only when the lowercased body contains a quoted "code" key, so a success
                // reply with a plain payload leaves model null and returns.
                if (!string.IsNullOrWhiteSpace(json) && json.ToLower().Contains("\"code\""))
                    model = JsonConvert.DeserializeObject<ErrorModel>(json);

                // No error body on a success status, or an error body with Result 1, counts as
                // success.
                if ((model == null && response.IsSuccessStatusCode) || (model != null && model.Result == 1))
                    return;

                // Reached for an error body whose Result is not 1, or for no error body with a
                // failing status. For example, a 500 with no "code" key leaves model null and goes
                // on to the 500 branch.
                if (response.StatusCode == HttpStatusCode.BadRequest && model?.Message != null &&
                    model.Message.Contains("invalid_grant"))
                {
                    throw new SvUnauthorizedException(model.Message);
                }

                // 404 uses the localized not-found text whatever the body says.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new BrareTec(response.StatusCode, AppResources.LabelResourceNotFound)
                    {
                        Result = ResultCode.E_Fail
                    };
                }

                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    if (json.Contains("\"E_IncompleteOperation\""))
                    {
                        throw new BrareTec(response.StatusCode, AppResources.ExceptionInsufficientRights)
                        {
                            Result = ResultCode.E_InsufficientRights
                        };
                    }

                    // model may be null here; the helper then returns at once and the IIS check
                    // still runs.
                    TryHandleInteropErrors(model, json, response);

                    TryHandleIISErrors(json, response);

                    throw new BrareTec(response.StatusCode, AppResources.ExceptionSvNotAccessible)
                    {
                        Result = ResultCode.E_SvNotAccessible
                    };
                }

                // Any other case throws: with the parsed model when there is one, or with the
                // reason phrase and no inner exception otherwise.
                throw model != null ? new BrareTec(model) : new BrareTec("Error: " + response.ReasonPhrase, (Exception)null);
            }
            catch (SvUnauthorizedException)
            {
                Messager.LogDebug("[WEBCLIENT]",
                    $"[{frame}] JsonResponse error: Unauthorized. (Request uri: {response.RequestMessage?.RequestUri})");
                throw;
            }
            catch (BrareTec exception)
            {
                Messager.LogDebug("[WEBCLIENT]",
                    $"[{frame}] JsonResponse server error: {exception.Result}, {exception.Message} | {exception.StackTrace}. (Request uri: {response.RequestMessage?.RequestUri})");

                throw;
            }
            catch (JsonSerializationException exception)
            {
                throw TryParseAsHtml(json, response, exception);
            }
            catch (JsonReaderException exception)
            {
                throw TryParseAsHtml(json, response, exception);
            }
            catch (Exception exception)
            {
                Messager.LogError("[WEBCLIENT]",
                    $"[{frame}] JsonResponse unknown error: {exception.Message} | {exception.StackTrace}. (Request uri: {response.RequestMessage?.RequestUri})");

                throw new BrareTec("Error: " + response.ReasonPhrase, exception);
            }
        }

        /// <summary>
        /// Throws when the body mentions MachineToApplication and returns otherwise. Both
        /// JsonResponse methods call it only for 500 responses, after the interop check.
        /// </summary>
        private static void TryHandleIISErrors(string json, HttpResponseMessage response)
        {
            if (json.Contains("MachineToApplication"))
            {
                throw new BrareTec(response.StatusCode, AppResources.ExceptionVirtualDirectoryNotConfigured)
                {
                    Result = ResultCode.E_VirtualDirectoryNotConfigured
                };
            }
        }

        /// <summary>
        /// Splits Error at the first hyphen into a fault code and a message. For example,
        /// "BadTimeout - no reply" gives code "BadTimeout" and message "no reply", which throws
        /// with E_SvNotAccessible. It returns without throwing when Error is null, has no hyphen,
        /// or holds a code not in the table.
        /// </summary>
        private static void TryHandleInteropErrors(ErrorModel em, string json, HttpResponseMessage response)
        {
            if (em?.Error == null)
                return;

            var delimiterIndex = em.Error.IndexOf('-');
            if (delimiterIndex < 0)
                return;

            var faultCode = em.Error.Substring(0, delimiterIndex).Trim();

            var message = em.Error.Substring(delimiterIndex + 1).Trim();

            // Any code in the table throws, including those that map to S_Ok.
            if (!MapFaultCodeToResultCode(faultCode, out ResultCode resultCode1))
                return;

            throw new BrareTec(response.StatusCode, MapFaultCodeToMessage(faultCode, message))
            {
                Result = resultCode1
            };
        }

        /// <summary>
        /// Only BadLicenseError is replaced with localized text; every other code keeps the
        /// server's message after the hyphen.
        /// </summary>
        private static string MapFaultCodeToMessage(string code, string message)
        {
            if (code == "BadLicenseError")
                return AppResources.ExceptionBadLicenseError;

            return message;
        }

        /// <summary>
        /// Returns true with a mapped code for each listed name. Unknown names return false and set
        /// E_Fail, so callers must look at the return value, not just the code.
        /// </summary>
        private static bool MapFaultCodeToResultCode(string code, out ResultCode resultCode)
        {
            switch (code)
            {
                // All the names that start with Good map to S_Ok.
                case "Good":
                case "GoodCompletesAsynchronously":
                case "GoodClamped":
                case "GoodResultsMayBeIncomplete":
                case "GoodLocalOverride":
                case "GoodShutdownEvent":
                case "GoodNoData":
                case "GoodMoreData":
                case "GoodDataIgnored":
                case "GoodNonCriticalTimeout":
                    resultCode = ResultCode.S_Ok;
                    return true;

                // Maps to E_IncompleteOperation.
                case "BadRequestTimeout":
                case "Uncertain":
                case "BadTooManyOperations":
                    resultCode = ResultCode.E_IncompleteOperation;
                    return true;

                // Argument, range and syntax names map to E_WrongParameter.
                case "BadTimestampArgumentInvalid":
                case "BadIndexRangeInvalid":
                case "BadWriteNotSupported":
                case "BadArgumentInvalid":
                case "BadTimestampInvalid":
                case "BadIndexRangeNoData":
                case "BadTimestampsToReturnInvalid":
                case "BadAttributeIdInvalid":
                case "BadOutOfRange":
                case "BadMaxAgeInvalid":
                case "BadDeadbandFilterInvalid":
                case "BadSyntaxError":
                    resultCode = ResultCode.E_WrongParameter;
                    return true;

                case "BadSessionIdInvalid":
                    resultCode = ResultCode.E_InvalidSessionId;
                    return true;

                case "BadSessionNotActivated":
                case "BadSessionClosed":
                    resultCode = ResultCode.E_AccessDenied;
                    return true;

                case "BadNoSubscription":
                case "BadSubscriptionIdInvalid":
                    resultCode = ResultCode.E_InvalidId;
                    return true;

                case "BadTooManyMonitoredItems":
                case "BadMaxConnectionsReached":
                case "BadTooManySubscriptions":
                    resultCode = ResultCode.E_MaxExceeded;
                    return true;

                // Timeout and communication names map to E_SvNotAccessible, the same code as the
                // generic 500 error.
                case "BadTimeout":
                case "BadNoCommunication":
                case "BadCommunicationError":
                case "UncertainNoCommunicationLastUsableValue":
                    resultCode = ResultCode.E_SvNotAccessible;
                    return true;

                case "BadVariableNameInvalid":
                case "BadVariableNameUnknown":
                case "BadObjectDeleted":
                    resultCode = ResultCode.E_UnknownVariable;
                    return true;

                // Access-denied, not-readable and not-writable names map to E_InsufficientRights.
                case "BadUserAccessDenied":
                case "BadNotReadable":
                case "BadNotWritable":
                    resultCode = ResultCode.E_InsufficientRights;
                    return true;

                case "BadLicenseError":
                    resultCode = ResultCode.E_LicenseError;
                    return true;

                case "BadTooManySessions":
                    resultCode = ResultCode.E_TooManyUsers;
                    return true;

                // These names return true with the generic E_Fail, so they still throw; names
                // missing from the table return false and do not.
                case "BadRequestCancelledByClient":
                case "BadShutdown":
                case "BadNotFound":
                case "BadNotImplemented":
                case "BadNotSupported":
                case "BadResourceUnavailable":
                case "BadUnexpectedError":
                case "UncertainInitialValue":
                case "BadOperationAbandoned":
                case "BadInternalError":
                case "BadWaitingForInitialData":
                case "BadMonitoringModeInvalid":
                case "UncertainLastUsableValue":
                case "UncertainSubstituteValue":
                case "BadNothingToDo":
                case "Bad":
                case "BadBrowseDirectionInvalid":
                case "UncertainEngineeringUnitsExceeded":
                    resultCode = ResultCode.E_Fail;
                    return true;

                // Matching is exact and case-sensitive, so "badtimeout" ends up here.
                default:
                    resultCode = ResultCode.E_Fail;
                    return false;
            }
        }

        /// <summary>
        /// Returns the body text for any success status. 401 throws SvUnauthorizedException, and
        /// any other failure throws BrareTec whose message is the numeric status, for example
        /// "404".
        /// </summary>
        public static async Task<string> HtmlResponse(HttpResponseMessage response, int frame = 0)
        {
            try
            {
                var result = await response.Content.ReadAsStringAsync();

                // The full body is written to the trace log, with nothing hidden.
                Messager.LogTrace("[WEBCLIENT]",
                    $"[{frame}] HtmlResponse: {result} (Request uri: {response.RequestMessage?.RequestUri})");

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        throw new SvUnauthorizedException();

                    // The body is discarded here; only the status number goes into the exception.
                    throw new BrareTec(((int)response.StatusCode).ToString(), (Exception)null);
                }

                return result;
            }
            catch (SvUnauthorizedException)
            {
                Messager.LogDebug("[WEBCLIENT]",
                    $"[{frame}] HtmlResponse error: Unauthorized. (Request uri: {response.RequestMessage?.RequestUri})");
                throw;
            }
            catch (BrareTec exception)
            {
                Messager.LogDebug("[WEBCLIENT]",
                    $"[{frame}] HtmlResponse server error: {exception.Result}, {exception.Message}. (Request uri: {response.RequestMessage?.RequestUri})");

                throw;
            }
            catch (Exception exception)
            {
                Messager.LogError("[WEBCLIENT]",
                    $"[{frame}] HtmlResponse unknown error: {exception.Message}. (Request uri: {response.RequestMessage?.RequestUri})");

                // Failures that are not already mapped, such as a read error, are wrapped with the
                // reason phrase.
                throw new BrareTec("Error: " + response.ReasonPhrase, exception);
            }
        }

        /// <summary>
        /// HTML bodies are logged only as the error text taken from their title, not as the whole
        /// page. TryParseAsHtml throws when the title is missing, and catching that BrareTec
        /// here keeps logging from throwing.
        /// </summary>
        public static void LogResponse(string json, HttpResponseMessage response, int frame = 0)
        {
            // Same doctype test as TryParseAsHtml, so only HTML bodies take this branch.
            if (json.StartsWith("<!DOCTYPE HTML", StringComparison.CurrentCultureIgnoreCase))
            {
                try
                {
                    // The BrareTec it returns when a title is found is not caught, so that case
                    // falls through to the plain log line below.
                    TryParseAsHtml(json, response, null);
                }
                catch (BrareTec exception)
                {
                    // The caught message is the reason-phrase text, for example "Error: Bad
                    // Gateway", so a page with no usable title is not logged in full.
                    Messager.LogTrace("[WEBCLIENT]", $"[{frame}] HtmlResponse {response.StatusCode}: {exception.Message}");

                    return;
                }
            }

            // Bodies that are not HTML, and HTML pages with a complete title, are logged in full
            // together with the status and request URI.
            Messager.LogTrace("[WEBCLIENT]",
                $"[{frame}] JsonResponse {response.StatusCode}: {json} (Request uri: {response.RequestMessage?.RequestUri})");
        }

        #endregion
    }
}
