using Newtonsoft.Json;

namespace ElvaTo.WebServices.OAuth.Models
{
    /// <summary>
    /// Token-service response; Error is set instead of the token fields when the request fails.
    /// </summary>
    public class GetTokenResult
    {
        [JsonProperty("error")]
        public string Error { get; set; }
        /// <summary>
        /// Authentication token
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Token type
        /// </summary>
        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Validity of the token in seconds
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// The token used to get the authentication token
        /// </summary>
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
