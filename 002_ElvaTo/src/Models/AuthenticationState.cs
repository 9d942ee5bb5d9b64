namespace ElvaTo.Models
{
    /// <summary>
    /// The login state of an account: Disabled without a refresh token, Working with a valid access token, AccessTokenExpired until the token is refreshed.
    /// </summary>
    public enum AuthenticationState
    {
        Disabled,
        Working,
        AccessTokenExpired
    }
}
