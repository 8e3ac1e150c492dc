using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Covers only the no-email reset path, and only the acting user is recorded, not the account that
/// was reset.
/// </summary>
public interface IUserLogService
{
    /// <summary>
    /// Logs the event of resetting the password of a user that has no email.
    /// </summary>
    /// <param name="currentUser">The user who is performing the reset password action.</param>
    Task LogResetUserPassword(UserDto currentUser, CancellationToken cancellationToken = default);

    // The older gateway logs account changes with jalridex.mdcs.models users; currentUser is the
    // one who acted.
    Task LogCreateUser(jalridex.mdcs.models.User user, jalridex.mdcs.models.User currentUser, CancellationToken cancellationToken = default);
    Task LogRegisterUser(jalridex.mdcs.models.User user, CancellationToken cancellationToken = default);
    Task LogUpdateUserRole(jalridex.mdcs.models.User user, jalridex.mdcs.models.User currentUser, CancellationToken cancellationToken = default);
    Task LogUpdateUser(jalridex.mdcs.models.User user, CancellationToken cancellationToken = default);
    Task LogRemoveUser(jalridex.mdcs.models.User user, jalridex.mdcs.models.User currentUser, CancellationToken cancellationToken = default);
    Task LogResetUserPassword(jalridex.mdcs.models.User user, CancellationToken cancellationToken = default);
}
