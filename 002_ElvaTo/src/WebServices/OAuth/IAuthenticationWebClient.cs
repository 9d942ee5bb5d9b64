/*
 * Declares token calls: GetToken and RefreshToken each take their own parameter type and return
 * GetTokenResult, and Logout returns a Boolean. ResetRawRestClient is the only synchronous member.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvaTo.WebServices.OAuth.Models;

namespace ElvaTo.WebServices.OAuth
{
    public interface IAuthenticationWebClient
    {
        Task<Boolean> IsSupported(CancellationToken token);

        Task<GetTokenResult> GetToken(GetTokenParameters parameters, CancellationToken ct);

        Task<GetTokenResult> RefreshToken(RefreshTokenParameters parameters, CancellationToken ct);

        Task<Boolean> Logout(RequestParameters parameters, CancellationToken ct);

        void ResetRawRestClient();

        Task RenewPassword(CancellationToken token);
    }
}
