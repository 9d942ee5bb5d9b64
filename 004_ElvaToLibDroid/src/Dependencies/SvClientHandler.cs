/*
 * AndroidClientHandler subclass whose TLS behaviour is fixed at construction. When told to ignore
 * certificate errors, it supplies a socket factory accepting any certificate and a hostname
 * verifier accepting any host. Otherwise it defers to the base handler.
 */
using System.Net.Http;
using Android.Net;
using Javax.Net.Ssl;
using Xamarin.Android.Net;

namespace ElvaTo.Lib.Droid.Dependencies
{
    internal class BypassHostnameVerifier : Java.Lang.Object, IHostnameVerifier
    {
        public bool Verify(string hostname, ISSLSession session)
        {
            return true;
        }
    }

    internal class SvAndroidClientHandler : AndroidClientHandler
    {
        private readonly bool _ignoreCertificateErrors;

        public SvAndroidClientHandler(bool ignoreCertificateErrors)
        {
            _ignoreCertificateErrors = ignoreCertificateErrors;
        }

        protected override SSLSocketFactory ConfigureCustomSSLSocketFactory(
            HttpsURLConnection connection)
        {
            if (_ignoreCertificateErrors)
            {
                // GetInsecure takes a 1000 ms handshake timeout and no session cache.
                return SSLCertificateSocketFactory.GetInsecure(1000, null);
            }

            return base.ConfigureCustomSSLSocketFactory(connection);
        }

        protected override IHostnameVerifier GetSSLHostnameVerifier(
            HttpsURLConnection connection)
        {
            if (_ignoreCertificateErrors)
            {
                return new BypassHostnameVerifier();
            }

            return base.GetSSLHostnameVerifier(connection);
        }
    }
}
