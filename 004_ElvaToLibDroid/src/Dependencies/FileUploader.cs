/*
 * Uploads a file as a multipart/form-data POST over Android's HttpURLConnection. The first part is
 * a JSON-serialized header object and the second is the file's bytes. The path-based overload
 * opens the file and hands the stream to the stream-based overload, which does all the work. That
 * overload copies the stream in 8192-byte pieces, reports progress as a fraction, then reads the
 * response code and throws on any status other than 200; errors are logged and rethrown.
 */
using Android.Util;
using Newtonsoft.Json;
using ElvaTo.Exceptions;
using ElvaTo.Lib.Droid.Helpers;
using ElvaTo.Messaging.Interfaces;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Java.Net;
using Java.IO;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class FileUploader : IFileUploader
    {
      
        public Task UploadFile(bool ignoreCertificates, string accessToken, string url, object header, string filePath, long length, IProgress<double> progress, CancellationToken token)
        {
            // The file is opened with FileShare.Read, so other readers can keep it open. The
            // stream is disposed by the other overload once its copy loop finishes.
            return this.UploadFile(ignoreCertificates, accessToken, url, header, filePath, System.IO.File.Open(filePath, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read), length, progress, token);
        }

        public async Task UploadFile(bool ignoreCertificates, string accessToken, string url, object header, string fileName, Stream fileStream, long length, IProgress<double> progress, CancellationToken token)
        {
            const int DataBufferSize = 8192;
            // This marker has to match the boundary declared in the Content-Type header, or the
            // server cannot split the parts.
            const string Boundary = "*****";
            const string LINE_FEED = "\r\n";

            // request parameters
            try
            {
                Log.Error("FileUploader", "Uploading file... {0} to {1}", fileName, url);

                using (URL serverUrl = new URL(url))
                using (HttpURLConnection httpUrlConnection = (HttpURLConnection)serverUrl.OpenConnection())
                {
                    // Only this connection skips the certificate checks.
                    if (ignoreCertificates && httpUrlConnection is Javax.Net.Ssl.HttpsURLConnection httpsUrlConnection)
                    {
                        HttpsHelper.IgnoreCertificateErrors(httpsUrlConnection);
                    }
                    httpUrlConnection.DoInput = true;
                    httpUrlConnection.DoOutput = true;
                    httpUrlConnection.UseCaches = false;
                    // Chunked streaming lets the body be sent without a Content-Length known in
                    // advance, instead of being buffered whole before sending.
                    httpUrlConnection.SetChunkedStreamingMode(DataBufferSize);
                    httpUrlConnection.RequestMethod = "POST";
                    httpUrlConnection.SetRequestProperty("Connection", "Keep-Alive");
                    httpUrlConnection.SetRequestProperty("Content-Type", "multipart/form-data;charset=UTF-8;boundary=" + Boundary);
                    httpUrlConnection.SetRequestProperty("Authorization", "Bearer " + accessToken);

                    using (var dataOutputStream = new DataOutputStream(httpUrlConnection.OutputStream))
                    {
                        // Each part starts with "--" plus the boundary, then its own headers, a
                        // blank line and its content.
                        await dataOutputStream.WriteBytesAsync("--" + Boundary + LINE_FEED);

                        // Send parameter json
                        await dataOutputStream.WriteBytesAsync("Content-Disposition: form-data; name=\"json\"" + LINE_FEED);
                        await dataOutputStream.WriteBytesAsync("Content-Type: application/json" + LINE_FEED);
                        await dataOutputStream.WriteBytesAsync(LINE_FEED);
                        await dataOutputStream.WriteBytesAsync(JsonConvert.SerializeObject(header) + LINE_FEED);


                        await dataOutputStream.WriteBytesAsync("--" + Boundary + LINE_FEED);


                        // The filename sent to the server is fixed and does not come from the
                        // fileName argument.
                        string name = "mystream.dat";

                        // File
                        await dataOutputStream.WriteBytesAsync("Content-Disposition: form-data; name=\"file\"; filename=\"" + name + "\"" + LINE_FEED);
                        await dataOutputStream.WriteBytesAsync("Content-Type: application/octet-stream" + LINE_FEED);
                        await dataOutputStream.WriteBytesAsync(LINE_FEED);

                        var buffer = new byte[8192];

                        double total = 0;


                        using (Stream contentStream = fileStream)
                        {
                            // Output the number of bytes we need to transmit so we can support the progress reporting
                            Log.Error("FileUploader", "Reading the file... {0} bytes", contentStream.Length);
                            int bytesRead = 0;
                            // The cancellation token is passed only to the reads, so cancellation
                            // is noticed between chunks, not during a write.
                            while ((bytesRead = await contentStream.ReadAsync(buffer, 0, 8192, token)) > 0)
                            {
                                await dataOutputStream.WriteAsync(buffer, 0, bytesRead);
                                total += bytesRead;
                                // A length of zero or less turns progress reporting off. With
                                // length 20000, the first full read reports 8192 / 20000 = 0.4096.
                                if (length > 0)
                                {
                                    progress?.Report(total / length);
                                }
                            }
                        }


                        // Write the terminating line
                        await dataOutputStream.WriteBytesAsync(LINE_FEED + "--" + Boundary + "--" + LINE_FEED);
                        Log.Error("FileUploader", "Upload finished...");

                        // Reading ResponseCode ends the request body and waits for the server's
                        // reply. Every part, including the closing boundary, must already be
                        // written by then.
                        HttpStatus httpCode = httpUrlConnection.ResponseCode;
                        var response = httpUrlConnection.ResponseMessage; //for the message only

                        Log.Info("FileUploader", "Server Response Code: " + httpCode);
                        Log.Info("FileUploader", "Server Response Message: " + response);
                        if (httpCode != HttpStatus.Ok)
                        {
                            // Any status other than 200, redirects and other 2xx codes included,
                            // is cast to System.Net.HttpStatusCode and thrown.
                            throw new BrareTec((System.Net.HttpStatusCode)httpCode);
                        }

                        await dataOutputStream.FlushAsync();
                        dataOutputStream.Close();
                        buffer = null;
                    }
                }

            }catch(Exception ex)
            {
                Log.Error("FileUploader", "Uploading error... {0} StackTrace:", ex.Message, ex.StackTrace);
                // A bare throw keeps the original stack trace for the caller after logging.
                throw;
            }
        }
    }

}
