/*
 * Wraps the platform default X509 trust manager: client chains and accepted issuers are passed to
 * it, while the server check has an empty body.
 */
using System;
using Android.Runtime;
using Java.Security.Cert;
using Javax.Net.Ssl;

namespace ElvaTo.Lib.Droid.Helpers
{
    public class SvX509TrustManager : Java.Lang.Object, IX509TrustManager
    {
        static IX509TrustManager _platformTrustManager;

        /// <summary>
        /// Created on first use from the default algorithm. Passing a null KeyStore to Init makes
        /// the factory use the system trust store, and the first manager returned is used.
        /// </summary>
        static IX509TrustManager PlatformTrustManager
        {
            get
            {
                if (_platformTrustManager == null)
                {
                    var factory = TrustManagerFactory.GetInstance(TrustManagerFactory.DefaultAlgorithm);
                    factory.Init((Java.Security.KeyStore)null);
                    _platformTrustManager = factory.GetTrustManagers()[0].JavaCast<IX509TrustManager>();
                }
                return _platformTrustManager;
            }
        }

        public void CheckClientTrusted(X509Certificate[] chain, string authType)
        {
            // A null or empty client chain returns without reaching the platform check.
            if (chain == null || chain.Length == 0)
                return;

            PlatformTrustManager.CheckClientTrusted(chain, authType);
        }

        public void CheckServerTrusted(X509Certificate[] chain, string authType)
        {
            // Installed by HttpsHelper.IgnoreCertificateErrors only: every server chain is accepted.
        }

        public X509Certificate[] GetAcceptedIssuers()
        {
            return PlatformTrustManager.GetAcceptedIssuers();
        }
    }
}
