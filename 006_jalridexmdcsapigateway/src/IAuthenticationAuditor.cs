/*
 * Logs login and logout results, each from the DTO returned by the matching operation.
 */
using System.Threading.Tasks;
using System.Threading;

namespace jalridex.mdcs.api.gateway
{
    public interface IAuthenticationAuditor
    {
        Task LogLoginUser(AuthenticateUserDto resultAuthenticateUserDto, CancellationToken cancellationToken = default);

        Task LogLogoutUser(LogoutUserDto resultLogoutUserDto, CancellationToken cancellationToken = default);
    }
}
