/*
 * Factory whose CreateHandler always returns null, first calling
 * CertificateValidator.AttachCertificateValidationCallback when certificate errors are to be
 * ignored.
 */
using System.Net.Http;
using ElvaTo.Lib.Droid.Helpers;
using ElvaTo.WebClient;

namespace ElvaTo.Lib.Droid.Dependencies
{
	public class DefaultHttpMessageHandlerFactory : IHttpMessageHandlerFactory
	{
        public HttpMessageHandler CreateHandler(bool ignoreCertificateErrors)
        {
            if (ignoreCertificateErrors) CertificateValidator.AttachCertificateValidationCallback();

            return null;
        }
    }
}
