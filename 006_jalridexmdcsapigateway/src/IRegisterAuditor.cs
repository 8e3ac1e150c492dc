/*
 * Logs a user registration from its RegisterUserDto.
 */
using System.Threading.Tasks;
using System.Threading;

namespace jalridex.mdcs.api.gateway
{
    public interface IRegisterAuditor
    {
        Task LogRegisterUser(RegisterUserDto result, CancellationToken cancellationToken = default);
    }
}
