using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;
/// <summary>
/// Logs external loggers activites
/// </summary>
public interface IExternalLoggersLogService
{
    /// <summary>
    /// Logs when an external logger is added
    /// </summary>
    /// <param name="externalLoggerDetails">Log details</param>
    /// <param name="isEnabled">The state of external logger</param>
    /// <param name="user">User who performed the add</param>
    /// <param name="logAction">External logger action</param>
    /// <param name="result">Result of modifying external logger configuration(success|fail)</param>
    Task LogExternalLoggerAdded(string externalLoggerDetails, bool isEnabled, UserDto user, ExternalLoggerLogAction logAction, ModifyExternalLoggerLogResult result, CancellationToken cancellationToken = default);
}
