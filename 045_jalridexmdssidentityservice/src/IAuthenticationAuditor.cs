/*
 * Records login and logout outcomes from SSO result objects, asynchronously and with an optional
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.identity.service;

public interface IAuthenticationAuditor
{
    Task LogLoginUser(AuthenticateSsoUserDto resultAuthenticateUserDto, CancellationToken cancellationToken = default);

    Task LogLogoutUser(LogoutSsoUserDto resultLogoutUserDto, CancellationToken cancellationToken = default);
}
