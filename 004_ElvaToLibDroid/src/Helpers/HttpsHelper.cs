/*
 * Replaces the process-wide HTTPS defaults used by Java HttpsURLConnection.
 */
using Javax.Net.Ssl;
using Java.Security;
using System.Net.Http;

namespace ElvaTo.Lib.Droid.Helpers
{
    public static class HttpsHelper
    {
        public static void IgnoreCertificateErrors()
        {
            Android.Util.Log.Warn("HttpsHelper", "IgnoreCertificateErrors = true");

            // The new SSL context is built only from SvX509TrustManager. Its socket factory and
            // SvHostnameVerifier become the defaults for HttpsURLConnection instances created
            // after this call.
            ITrustManager[] trustManagers = new ITrustManager[] { new SvX509TrustManager() };

            SSLContext sc = SSLContext.GetInstance("SSL");
            sc.Init(null, trustManagers, new SecureRandom());
            HttpsURLConnection.DefaultSSLSocketFactory = sc.SocketFactory;
            HttpsURLConnection.DefaultHostnameVerifier = new SvHostnameVerifier();
        }
        
    }
}
