/*
 * Adds the refresh token sent with the refresh_token grant to the client keys and scopes inherited
 * from TokenRequestParameters; the one-argument constructor leaves it null.
 */
namespace ElvaTo.WebServices.OAuth.Models
{
    public class RefreshTokenParameters : TokenRequestParameters
    {
        public RefreshTokenParameters(bool ignoreCertificateErrors) : base(ignoreCertificateErrors)
        {
        }

        public RefreshTokenParameters(
            bool ignoreCertificates,
            string refreshToken) : base(ignoreCertificates)
        {
            RefreshToken = refreshToken;
        }

        public string RefreshToken { get; set; }
    }
}
