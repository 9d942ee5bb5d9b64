/*
 * Rejects an empty hostname or a null session, and otherwise defers to the platform default HTTPS
 * hostname verifier.
 */
using System;
using Javax.Net.Ssl;

namespace ElvaTo.Lib.Droid.Helpers
{
    public class SvHostnameVerifier : Java.Lang.Object, IHostnameVerifier
    {
        public bool Verify(string hostname, ISSLSession session)
        {
            if (string.IsNullOrEmpty(hostname) || session == null)
                return false;

            return HttpsURLConnection.DefaultHostnameVerifier.Verify(hostname, session);
        }
    }
}
