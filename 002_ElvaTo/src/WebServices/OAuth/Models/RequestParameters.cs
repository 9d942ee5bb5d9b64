/*
 * Holds the bearer access token and the certificate-error flag read by AuthenticationWebClient's
 * requests; the parameterless constructor leaves the token null and the flag false.
 */
namespace ElvaTo.WebServices.OAuth.Models
{
    public class RequestParameters
    {
        public string AccessToken;

        public bool IgnoreCertificateErrors;

        public RequestParameters(bool ignoreCertificateErrors)
        {
            IgnoreCertificateErrors = ignoreCertificateErrors;
        }

        public RequestParameters()
        {
            
        }

        public RequestParameters(string accessToken, bool ignoreCertificateErrors) : this(ignoreCertificateErrors)
        {
            AccessToken = accessToken;
        }
    }
}
