/*
 * Base for token requests that fills client credentials from Config, fixes the scope list and
 * passes an empty access token to RequestParameters.
 */
using ElvaTo.Core.AppConfiguration;

namespace ElvaTo.WebServices.OAuth.Models
{
    public  class TokenRequestParameters:RequestParameters
    {
        public TokenRequestParameters(bool ignoreCertificates) : base(string.Empty, ignoreCertificates)
        {
            ClientId = Config.ClientID;
            ClientSecret = Config.ClientSecret;
            // Takes Config.ClientID, so the client_publickey form field always equals the client
            // id.
            ClientPublicKey = Config.ClientID;
            ClientPrivateKey = Config.ClientPrivateKey;
        }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string ClientPublicKey { get; set; }

        public string ClientPrivateKey { get; set; }

        /// <summary>
        /// Fixed space-separated scope string sent as the scope field of both token grants; it has
        /// no setter.
        /// </summary>
        public string Scopes
        {
            get
            {
                return "RealtimeData RealtimeAlarm HistoricalData GraphicalData Geolocation Tracking Messaging";
            }
        }
    }
}
