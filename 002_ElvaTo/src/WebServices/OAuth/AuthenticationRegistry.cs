/*
 * Maps a base endpoint to the OAuth token, logout and change-password URLs by plain string
 * concatenation.
 */
namespace ElvaTo.WebServices.OAuth
{
    public class AuthenticationRegistry
    {
        public string GetToken(string endPoint) => endPoint + "/OAuth/token";

        public string Logout(string endPoint) => endPoint + "/OAuth/Account/Logout";

        public string PasswordExpired(string endPoint) => endPoint + "/OAuth/Account/ChangePassword";
    }
}
