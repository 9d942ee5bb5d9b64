using Net.Shared.Property;
using ElvaTo.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaTo.Authenticator
{
    /// <summary>
    /// Reports authentication errors along with the server they came from.
    /// </summary>
    public delegate void AuthErrorEventHandler(string serverId, string message);

    /// <summary>
    /// Per-account authentication. Requests go through Request so that the authenticator supplies
    /// the credentials.
    /// </summary>
    public interface IAuthenticator
    {
        event EventHandler<string> RefreshTokenUpdated;
        event EventHandler LoggedOut;

        event AuthErrorEventHandler AuthError;

        /// <summary>
        /// The request delegate receives a bool and a key/value pair from the authenticator and
        /// returns the result.
        /// </summary>
        Task<T> Request<T>(Func<bool, KeyValuePair<string, string>, Task<T>> request);

        Task Request(Func<bool, KeyValuePair<string, string>, Task> request);

        Task Login(string userName, string password);

        Task Logout();

        ValueProperty<string> RefreshToken { get; }

        /// <summary>
        /// Connection flags are observable properties so settings can bind to them.
        /// </summary>
        ValueProperty<bool> IgnoreCertificateErrors { get; }
        ValueProperty<bool> IgnoreConnectionErrors { get; }
        Cached<bool> Working { get; }

        string AccountId { get; }

        bool Connenting { get; }

        AuthenticationState State { get; }

        /// <summary>
        /// Clears certificate errors for this account.
        /// </summary>
        void ResetCertificateErrors();

        void Cancel();
    }
}
