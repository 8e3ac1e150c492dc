using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Defines contract for logging sso configuration changes.
/// </summary>
public interface ISsoConfigurationLogService
{
    /// <summary>
    /// Logs the sso configuration changed.
    /// </summary>
    /// <param name="ssoConfig">The new sso configuration.</param>
    /// <param name="result">The result of log action.</param>
    /// <param name="user">The user who performed the change.</param>
    Task LogSsoConfiguration(SsoConfigDto ssoConfig, SsoConfigurationLog.SsoConfigurationLogResult result, UserDto user, CancellationToken cancellationToken = default);
}
