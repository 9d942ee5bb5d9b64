/*
 * Serves WebView requests for files under a "/libs/" path from copies in the app's cache
 * directory, downloading them on a miss. Load filters the request, picks the file by a registered
 * name or by a SHA-256 name of the URL, and streams it back. A file older than MaxAgeMillis is
 * deleted and Load runs again. On a miss, DownloadAndStore saves the body and registers the URL
 * with its content type and encoding, and Load then serves the new file.
 */
using System;
using System.Net.Http;
using System.IO;
using System.Collections.Generic;
using Java.IO;
using Java.Net;
using Android.Util;
using Android.Webkit;
using Android.Net;
using ElvaTo.Lib.Droid.Helpers;
using ElvaTo.Lib.Droid.Dependencies;
using Newtonsoft.Json.Linq;
using Android.OS;
using Android.App;

namespace ElvaTo.Lib.Droid.Renderers
{
    public class SvWebViewCache
    {
        /// <summary>
        /// Describes one stored file: the URL it came from, its path on disk, and the MIME type and
        /// encoding to answer with. A null MimeType or Encoding falls back to defaults in Load.
        /// </summary>
        public class CacheEntry
        {
            public string Url;
            public string FileName;
            public string MimeType;
            public string Encoding;
            public CacheEntry(string url, string fileName, string mimeType, string encoding)
            {
                Url = url;
                FileName = fileName;
                MimeType = mimeType;
                Encoding = encoding;
            }
        }

        const long MaxAgeMillis = 86400000; // 1 day

        static Dictionary<string, int> usage = new Dictionary<string, int>();

        readonly Java.IO.File _cacheDir;

        public SvWebViewCache() : this(Application.Context.CacheDir)
        {

        }

        readonly Dictionary<string, CacheEntry> _cacheEntries = new Dictionary<string, CacheEntry>();
        public SvWebViewCache(Java.IO.File cacheDir)
        {
            _cacheDir = cacheDir;
        }

        public void Register(string url, string cacheFileName, string mimeType, string encoding)
        {
            _cacheEntries[url] = new CacheEntry(url, cacheFileName, mimeType, encoding);
        }

        public WebResourceResponse Load(IWebResourceRequest request)
        {
            try {
                Android.Net.Uri webUrl = request?.Url;
                string url = webUrl?.ToString();
                // Only URLs with no query string and a path containing "/libs/" are cached; null
                // tells the caller there is no cached response.
                if (string.IsNullOrEmpty(url) || url.Contains("?") || url.IndexOf("/libs/") < 0) return null;
                // The extension comes from the last path segment, so app.js gives .js; a segment
                // without an extension is not cached.
                string extension = System.IO.Path.GetExtension(webUrl.LastPathSegment);
                if (string.IsNullOrEmpty(extension)) return null;

                int u;
                usage.TryGetValue(url, out u);
                usage[url] = u + 1;

                _cacheEntries.TryGetValue(url, out CacheEntry cache);
                // The cache file is named after a hash of the whole URL plus its extension, so each
                // URL has its own cache file.
                string cacheFile = System.IO.Path.Combine(_cacheDir.AbsolutePath, HashOf(url) + extension);
                // A path that resolves outside the cache folder is refused.
                if (!IsInsideFolder(_cacheDir.AbsolutePath, cacheFile)) return null;
                // A registered file name wins over the hashed one; after a download, both are the
                // same path.
                string fileName = cache?.FileName ?? cacheFile;
                Java.IO.File file = new Java.IO.File(fileName);
                if (file.Exists()) {
                    // The age is the current time minus the file's last-modified time, in
                    // milliseconds. A stale file is deleted, and the retry downloads a fresh copy.
                    long fileAgeMillis = Java.Lang.JavaSystem.CurrentTimeMillis() - file.LastModified();
                    if (fileAgeMillis > MaxAgeMillis) {
                        Log.Debug(nameof(SvWebViewCache), "Resource is too old. Deleting from cache: " + url);
                        file.Delete();
                        return Load(request);
                    }

                    Log.Debug(nameof(SvWebViewCache), "Loading from cache: " + url);
                    try {
                        // Without a registration, the MIME type is guessed from the file name and
                        // the encoding defaults to UTF-8.
                        string mimeType = cache?.MimeType ?? MediaViewer.GetMimeType(fileName);
                        Log.Debug(nameof(SvWebViewCache), "Mime: " + mimeType);
                        Log.Debug(nameof(SvWebViewCache), "Encoding: " + (cache?.Encoding ?? "UTF-8"));
                        return new WebResourceResponse(
                                mimeType,
                                cache?.Encoding ?? "UTF-8",
                                System.IO.File.OpenRead(fileName)
                                );
                    } catch (Java.IO.FileNotFoundException ex) {
                        Log.Debug(nameof(SvWebViewCache), "Error loading cached file: " + file.Path + " : " + ex.Message, ex);
                        //No file found. Load from internet

                    }
                }

                // A download failure throws into the outer catch, which logs it and returns null.
                // On success, the retry finds the fresh file and its registration.
                DownloadAndStore(url, cacheFile);
                return Load(request);
            } catch (Exception ex) {
                Log.Error(nameof(SvWebViewCache), "Error loading resource: " + ex.Message + ex.StackTrace);
                return null;
            }
        }

        private static string HashOf(string text)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create()) {
                byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text));
                // The 32 hash bytes become 64 upper-case hex characters once the dashes are
                // removed.
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator stops a sibling folder such as cache2 from passing as inside
            // cache.
            string basePath = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return System.IO.Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        private void DownloadAndStore(string url, string path)
        {
            Log.Debug(nameof(SvWebViewCache), "Downloading resource: " + url);
            using (URL webUrl = new URL(url)) {
                using (URLConnection webConn = webUrl.OpenConnection()) {
                    using (var input = webConn.InputStream) {
                        try {
                            using (var output = System.IO.File.Create(path)) {
                                input.CopyTo(output);

                            }
                        } catch {
                            // The partial file is deleted so that a later Load does not serve it
                            // as a fresh copy.
                            System.IO.File.Delete(path);
                            throw;
                        }
                    }
                    // The URL is registered only after the body is fully written, so Load can
                    // answer with the server's content type and encoding.
                    Register(url, path, webConn.ContentType, webConn.ContentEncoding);
                }
            }
            Log.Debug(nameof(SvWebViewCache), "Cache file: " + path + " stored. ");
        }
    }
}
