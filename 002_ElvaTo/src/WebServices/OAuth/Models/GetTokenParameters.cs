/*
 * Carries the username and password for the password-grant token request, on top of the client
 * keys, scopes and certificate flag from TokenRequestParameters.
 */
using ElvaTo.Core.AppConfiguration;

namespace ElvaTo.WebServices.OAuth.Models
{
    public class GetTokenParameters : TokenRequestParameters
    {
        /// <summary>
        /// Leaves Username and Password null for the caller to set.
        /// </summary>
        public GetTokenParameters(bool ignoreCertificates) : base(ignoreCertificates)
        {
        }

        public GetTokenParameters(
            string username,
            string password,
            bool ignoreCertificates) : base(ignoreCertificates)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
