/*
 * Swaps one Android HttpsURLConnection's TLS socket factory and hostname verifier for ones built
 * from the Sv trust manager and verifier, logging a warning on each call.
 */
using Javax.Net.Ssl;
using Java.Security;
using System.Net.Http;

namespace ElvaTo.Lib.Droid.Helpers
{
    public static class HttpsHelper
    {
        public static void IgnoreCertificateErrors(HttpsURLConnection connection)
        {
            Android.Util.Log.Warn("HttpsHelper", "IgnoreCertificateErrors = true");

            ITrustManager[] trustManagers = new ITrustManager[] { new SvX509TrustManager() };

            SSLContext sc = SSLContext.GetInstance("SSL");
            // Null key managers mean no client certificate is sent.
            sc.Init(null, trustManagers, new SecureRandom());
            connection.SSLSocketFactory = sc.SocketFactory;
            connection.HostnameVerifier = new SvHostnameVerifier();
        }
        
    }
}
