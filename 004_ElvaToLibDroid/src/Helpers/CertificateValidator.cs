/*
 * Decides whether a server certificate is accepted for HttpWebRequest connections. It looks up the
 * request's host and port among the accounts from IAccountManagement.
 * AttachCertificateValidationCallback installs the check process-wide on ServicePointManager.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.Models;

namespace ElvaTo.Lib.Droid.Helpers
{
    public static class CertificateValidator
    {
        public static bool ServerCertificateValidationCallback(
            Object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            var req = sender as HttpWebRequest;

            var account = Net.Shared.Kernel.Get<IAccountManagement>(true).Accounts.FirstOrDefault(x => string.Equals(x.Hostname, $"https://{req?.Address.Host}:{req?.Address.Port}", StringComparison.OrdinalIgnoreCase));

            // Accepted if the matched account has IgnoreCertificateErrors set, or otherwise only
            // when the platform reported no policy errors.
            return (account?.IgnoreCertificateErrors ?? false) || sslPolicyErrors == SslPolicyErrors.None;
        }

        public static void AttachCertificateValidationCallback()
        {
            ServicePointManager.ServerCertificateValidationCallback = ServerCertificateValidationCallback;
        }
    }
}
