// Stand-in for Mono.Android's Java.* / Javax.* bindings and Android.Runtime (not served by NuGet): called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Javax.Net.Ssl;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { IntPtr Handle { get; } }
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute { }
    // Resource ids are already final here; nothing to update.
    public static class ResourceIdManager { public static void UpdateIdValues() { } }
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
        // An exception the main thread did not handle: told to the handlers, else printed.
        internal static void Raise(Exception e)
        {
            if (UnhandledExceptionRaiser == null) Console.WriteLine("[main] " + e);
            else UnhandledExceptionRaiser(null, new RaiseThrowableEventArgs(e));
        }
    }
    public static class Extensions
    {
        /// <summary>
        /// This is a plain C# cast that throws InvalidCastException when o is not already a T,
        /// whereas Android converts the Java peer to a new wrapper of type T.
        /// </summary>
        public static T JavaCast<T>(this IJavaObject o) where T : class, IJavaObject => (T)o;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute { public ExportAttribute(string name) { } }
}

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        static long next;
        /// <summary>
        /// The handle is only a counter unique within the process and not a JNI reference.
        /// </summary>
        IntPtr handle = new IntPtr(Interlocked.Increment(ref next));
        public Object() { }
        /// <summary>
        /// The handle and ownership arguments are ignored in this stub, so the object gets a fresh
        /// counter handle rather than wrapping the given one.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
        public IntPtr Handle => handle;
        public void Dispose() { Dispose(true); handle = IntPtr.Zero; }
        protected virtual void Dispose(bool disposing) { }
        public static implicit operator Object(string s) => s == null ? null : new String(s);
    }
    public sealed class String : Object
    {
        readonly string s;
        public String(string s) { this.s = s; }
        public override string ToString() => s;
    }
    public class Throwable : System.Exception { public Throwable(string message = null, System.Exception inner = null) : base(message, inner) { } }
    public class Exception : Throwable { public Exception(string message = null, System.Exception inner = null) : base(message, inner) { } }
    public class RuntimeException : Exception { public RuntimeException(string message = null) : base(message) { } }
    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string message = null) : base(message) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException(string message = null) : base(message) { } }
    public sealed class Class : Object
    {
        Class(Type t) { Type = t; }
        internal Type Type { get; }
        public string Name => Type.FullName;
        public static Class FromType(Type t) => new Class(t);
    }
    public static class Integer { public const int MaxValue = int.MaxValue; }
    public static class JavaSystem { public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
    public static class Math { public static float Abs(float f) => System.Math.Abs(f); }
    public sealed class Runtime : Object
    {
        const long Heap = 512L << 20; // a phone's large heap limit
        public static Runtime GetRuntime() => new Runtime();
        /// <summary>
        /// Memory figures come from the process working set and the .NET GC, capped at Heap, rather
        /// than from a Java heap.
        /// </summary>
        public long TotalMemory() => System.Math.Min(Heap, System.Diagnostics.Process.GetCurrentProcess().WorkingSet64);
        public long FreeMemory() => System.Math.Max(0, TotalMemory() - GC.GetTotalMemory(false));
        public long MaxMemory() => Heap;
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception { public IOException(string message = null, System.Exception inner = null) : base(message, inner) { } }
    public class FileNotFoundException : IOException { public FileNotFoundException(string message = null) : base(message) { } }
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public long LastModified() => Exists() ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(Path)).ToUnixTimeMilliseconds() : 0;
        /// <summary>
        /// This stub deletes only files and returns false for a directory, whereas
        /// java.io.File.delete also removes an empty directory.
        /// </summary>
        public bool Delete() { if (!System.IO.File.Exists(Path)) return false; System.IO.File.Delete(Path); return true; }
        public override string ToString() => Path;
    }
    public class DataOutputStream : Java.Lang.Object
    {
        readonly Stream s;
        public DataOutputStream(Stream s) { this.s = s; }
        public Task WriteBytesAsync(string str) => WriteAsync(str.Select(c => (byte)c).ToArray(), 0, str.Length);
        public Task WriteAsync(byte[] b, int off, int len) => s.WriteAsync(b, off, len);
        public Task FlushAsync() => s.FlushAsync();
        public void Close() => s.Dispose();
        protected override void Dispose(bool disposing) => s.Dispose();
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public static Locale Default => new Locale();
        static string Name => string.IsNullOrEmpty(System.Globalization.CultureInfo.CurrentCulture.Name) ? "en-US" : System.Globalization.CultureInfo.CurrentCulture.Name;
        public string Language => Name.Split('-')[0];
        public string Country => Name.Split('-').Skip(1).LastOrDefault() ?? "";
        public override string ToString() => Country == "" ? Language : Language + "_" + Country;
    }
    public sealed class UUID : Java.Lang.Object
    {
        readonly long msb, lsb;
        public UUID(long mostSigBits, long leastSigBits) { msb = mostSigBits; lsb = leastSigBits; }
        public override string ToString()
        {
            var h = msb.ToString("x16") + lsb.ToString("x16");
            return $"{h.Substring(0, 8)}-{h.Substring(8, 4)}-{h.Substring(12, 4)}-{h.Substring(16, 4)}-{h.Substring(20)}";
        }
    }
}

namespace Java.Util.Concurrent
{
    public enum TimeUnit { Nanoseconds, Microseconds, Milliseconds, Seconds, Minutes, Hours, Days }
}

namespace Java.Security
{
    public class SecureRandom : Java.Lang.Object { }
    public class KeyStore : Java.Lang.Object { }
}

namespace Java.Security.Cert
{
    public class CertificateException : Java.Lang.Exception { public CertificateException(string message = null) : base(message) { } }
    public class X509Certificate : Java.Lang.Object
    {
        public X509Certificate(X509Certificate2 c) { Certificate = c; }
        internal X509Certificate2 Certificate { get; }
    }
}

namespace Javax.Net.Ssl
{
    using Java.Security.Cert;
    public interface ITrustManager : IJavaObject { }
    public interface IKeyManager : IJavaObject { }
    public interface IX509TrustManager : ITrustManager
    {
        void CheckClientTrusted(X509Certificate[] chain, string authType);
        void CheckServerTrusted(X509Certificate[] chain, string authType);
        X509Certificate[] GetAcceptedIssuers();
    }
    public interface ISSLSession : IJavaObject { }
    public interface IHostnameVerifier : IJavaObject { bool Verify(string hostname, ISSLSession session); }

    // The system's trust store: a chain must build to a trusted root.
    sealed class PlatformTrustManager : Java.Lang.Object, IX509TrustManager
    {
        public void CheckClientTrusted(X509Certificate[] chain, string authType) => Check(chain);
        public void CheckServerTrusted(X509Certificate[] chain, string authType) => Check(chain);
        /// <summary>
        /// This stub returns an empty array, whereas Android's default trust manager lists the
        /// system's trusted CA certificates.
        /// </summary>
        public X509Certificate[] GetAcceptedIssuers() => new X509Certificate[0];
        static void Check(X509Certificate[] chain)
        {
            using (var c = new X509Chain())
            {
                foreach (var x in chain.Skip(1)) c.ChainPolicy.ExtraStore.Add(x.Certificate);
                // The chain is built under X509Chain's default policy, which also checks
                // revocation online.
                if (!c.Build(chain[0].Certificate)) throw new CertificateException("Trust anchor for certification path not found.");
            }
        }
    }
    public sealed class TrustManagerFactory : Java.Lang.Object
    {
        public static string DefaultAlgorithm => "PKIX";
        public static TrustManagerFactory GetInstance(string algorithm) => new TrustManagerFactory();
        /// <summary>
        /// The key store is ignored, so the factory always trusts the system roots, whereas Android
        /// would trust only the certificates in a given key store.
        /// </summary>
        public void Init(Java.Security.KeyStore ks) { }
        public ITrustManager[] GetTrustManagers() => new ITrustManager[] { new PlatformTrustManager() };
    }
    public class SSLSocketFactory : Java.Lang.Object
    {
        internal ITrustManager[] TrustManagers = { new PlatformTrustManager() };
        internal bool Insecure;
    }
    public sealed class SSLContext : Java.Lang.Object
    {
        public static SSLContext GetInstance(string protocol) => new SSLContext();
        /// <summary>
        /// The key managers and random source are ignored in this stub, so no client certificate is
        /// ever presented.
        /// </summary>
        public void Init(IKeyManager[] km, ITrustManager[] tm, Java.Security.SecureRandom random) { SocketFactory = new SSLSocketFactory { TrustManagers = tm ?? new ITrustManager[] { new PlatformTrustManager() } }; }
        public SSLSocketFactory SocketFactory { get; private set; } = new SSLSocketFactory();
    }
    public class HttpsURLConnection : Java.Net.HttpURLConnection
    {
        public HttpsURLConnection(Java.Net.URL url) : base(url) { }
        public static SSLSocketFactory DefaultSSLSocketFactory { get; set; } = new SSLSocketFactory();
        public static IHostnameVerifier DefaultHostnameVerifier { get; set; }
        public SSLSocketFactory SSLSocketFactory { get; set; } = DefaultSSLSocketFactory;
        public IHostnameVerifier HostnameVerifier { get; set; } = DefaultHostnameVerifier;

        // The chain goes to the socket factory's trust managers; a name mismatch to the hostname verifier.
        internal bool Accept(X509Certificate2 cert, X509Chain chain, SslPolicyErrors e)
        {
            if ((e & ~SslPolicyErrors.RemoteCertificateNameMismatch) != 0 && !(SSLSocketFactory?.Insecure ?? false))
                try
                {
                    var certs = (chain?.ChainElements.Cast<X509ChainElement>().Select(x => x.Certificate) ?? new[] { cert }).Select(c => new X509Certificate(c)).ToArray();
                    var tms = SSLSocketFactory?.TrustManagers?.OfType<IX509TrustManager>().ToList();
                    if (tms == null || tms.Count == 0) return false;
                    // The auth type is always "RSA" here, whatever key the server actually used.
                    foreach (var tm in tms) tm.CheckServerTrusted(certs, "RSA");
                }
                catch (System.Exception) { return false; }
            // The hostname verifier receives a null session, whereas Android passes the live SSL
            // session.
            return (e & SslPolicyErrors.RemoteCertificateNameMismatch) == 0 || (HostnameVerifier?.Verify(Url.Host, null) ?? false);
        }
        internal override HttpMessageHandler Handler() => new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => Accept(c, ch, e) };
    }
}

namespace Java.Net
{
    public enum HttpStatus { Ok = 200 }
    public class URL : Java.Lang.Object
    {
        readonly Uri uri;
        public URL(string spec) { uri = new Uri(spec); }
        internal string Host => uri.Host;
        public URLConnection OpenConnection() => uri.Scheme == "https" ? new HttpsURLConnection(this) : new HttpURLConnection(this);
        public override string ToString() => uri.ToString();
    }
    // A connection over HttpClient: the request goes out when the response is first read.
    public class URLConnection : Java.Lang.Object
    {
        sealed class Body : MemoryStream { protected override void Dispose(bool disposing) { } }
        readonly Dictionary<string, string> props = new Dictionary<string, string>();
        Body body;
        HttpResponseMessage response;
        internal URLConnection(URL url) { Url = url; }
        internal URL Url { get; }
        public bool DoInput { get; set; } = true;
        public bool DoOutput { get; set; }
        public bool UseCaches { get; set; }
        public string RequestMethod { get; set; } = "GET";
        public void SetRequestProperty(string key, string value) => props[key] = value;
        public Stream OutputStream => body ?? (body = new Body());
        internal virtual HttpMessageHandler Handler() => new HttpClientHandler();
        internal HttpResponseMessage Response
        {
            get
            {
                if (response != null) return response;
                var m = new HttpRequestMessage(new HttpMethod(body != null && RequestMethod == "GET" ? "POST" : RequestMethod), Url.ToString());
                if (body != null) m.Content = new ByteArrayContent(body.ToArray());
                foreach (var p in props)
                    if (!m.Headers.TryAddWithoutValidation(p.Key, p.Value)) m.Content?.Headers.TryAddWithoutValidation(p.Key, p.Value);
                try { return response = new HttpClient(Handler()).SendAsync(m).GetAwaiter().GetResult(); }
                catch (HttpRequestException e) { throw new Java.IO.IOException(e.Message, e); }
            }
        }
        public Stream InputStream => Response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
        public string ContentType => Response.Content.Headers.ContentType?.ToString();
        public string ContentEncoding => Response.Content.Headers.ContentEncoding.FirstOrDefault();
        protected override void Dispose(bool disposing) => response?.Dispose();
    }
    public class HttpURLConnection : URLConnection
    {
        public HttpURLConnection(URL url) : base(url) { }
        /// <summary>
        /// This stub ignores the chunk length: the body is always buffered in memory and sent in
        /// one piece once the response is read.
        /// </summary>
        public void SetChunkedStreamingMode(int chunkLength) { }
        public HttpStatus ResponseCode => (HttpStatus)(int)Response.StatusCode;
        public string ResponseMessage => Response.ReasonPhrase;
    }
    public abstract class SocketAddress : Java.Lang.Object { }
    public class InetSocketAddress : SocketAddress
    {
        public InetSocketAddress(string host, int port) { Host = host; Port = port; }
        public string Host { get; }
        public int Port { get; }
    }
    public class Socket : Java.Lang.Object
    {
        readonly System.Net.Sockets.TcpClient tcp = new System.Net.Sockets.TcpClient();
        public async Task ConnectAsync(SocketAddress address, int timeoutMs)
        {
            var a = (InetSocketAddress)address;
            var c = tcp.ConnectAsync(a.Host, a.Port);
            if (await Task.WhenAny(c, Task.Delay(timeoutMs)) != c) throw new Java.IO.IOException("connect timed out");
            await c;
        }
        protected override void Dispose(bool disposing) => tcp.Dispose();
    }
}

namespace Org.Xmlpull.V1
{
    public class XmlPullParserException : Java.Lang.Exception { }
}
