using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Interface for logging authentication events.
/// </summary>
public interface IAuthenticationLogService
{
    /// <summary>
    /// Logs a login event for a user.
    /// </summary>
    /// <param name="user">The related user.</param>
    Task LogLoginEvent(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs a logout event for a user.
    /// </summary>
    /// <param name="user">The related user.</param>
    Task LogLogoutEvent(UserDto user, CancellationToken cancellationToken = default);
}
