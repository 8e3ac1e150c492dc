using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Category controlling Smtp events
/// </summary>
public interface ISmtpLogService
{
    /// <summary>
    /// Logs the event of enabling smtp configuration.
    /// </summary>
    /// <param name="user">The user performing the action</param>
    Task LogEnableSmtpSuccess(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event of disabling smtp configuration.
    /// </summary>
    /// <param name="user">The user performing the action</param>
    Task LogDisableSmtpSuccess(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event when a smtp configuration is successfully updated.
    /// </summary>
    /// <param name="user">The user updating the configuration.</param>
    Task LogUpdateSmtpConfigSuccess(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event when a smtp configuration is failed to update.
    /// </summary>
    /// <param name="user">The user updating the configuration.</param>
    Task LogUpdateSmtpConfigFailed(UserDto user, CancellationToken cancellationToken = default);
}
