/*
 * Builds an HttpMessageHandler, told whether certificate errors should be ignored.
 */
using System.Net.Http;

namespace ElvaTo.WebClient
{
	public interface IHttpMessageHandlerFactory
	{
		HttpMessageHandler CreateHandler(bool ignoreCertificateErrors);
	}
}
