/*
 * Factory that returns an SvAndroidClientHandler, passing on whether certificate and hostname
 * checks should be skipped.
 */
using System.Net.Http;
using Xamarin.Android.Net;
using ElvaTo.WebClient;

namespace ElvaTo.Lib.Droid.Dependencies
{
	public class ModernHttpMessageHandlerFactory : IHttpMessageHandlerFactory
	{
        public HttpMessageHandler CreateHandler(bool ignoreCertificateErrors)
        {
            return new SvAndroidClientHandler(ignoreCertificateErrors);
        }
    }
}
