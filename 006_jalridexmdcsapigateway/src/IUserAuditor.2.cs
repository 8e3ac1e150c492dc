/*
 * Declares asynchronous audit hooks for user results: creation, role change, profile update,
 * deletion and password reset, each with an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
  public interface IUserAuditor
  {
    Task LogCreateUser(CreateUserDto result, CancellationToken cancellationToken = default);

    Task LogUpdateUserRole(UpdateUserRoleDto result, CancellationToken cancellationToken = default);

    Task LogUpdateUser(UpdateUserCommandResponse result, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletion is recorded from the user cleanup command's response.
    /// </summary>
    Task LogDeleteUser(UserCleanupCommandResponse result, CancellationToken cancellationToken = default);

    /// <summary>
    /// Password resets are recorded from the reset command's response.
    /// </summary>
    Task LogResetUserPassword(ResetPasswordCommandResponse result, CancellationToken cancellationToken = default);
  }
}
