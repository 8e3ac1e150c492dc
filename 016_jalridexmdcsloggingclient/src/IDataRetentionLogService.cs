using jalridex.mdss.core.infrastructure;
using static jalridex.mdss.core.infrastructure.DataRetentionLog;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Log data retention activities
/// </summary>
public interface IDataRetentionLogService
{
    /// <summary>
    /// Logs the data retention event has been enabled or disabled
    /// </summary>
    /// <param name="user">User who performed the change</param>
    /// <param name="isEnabled">Data retention state</param>
    /// <param name="logLevel">log levels</param>
    Task LogEnableDisable(UserDto user, bool isEnabled, AuditLogLevel logLevel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event of changing the number of days data will be retained
    /// </summary>
    /// <param name="user">User who performed the change</param>
    /// <param name="modifiedDays">New number of days the data has been changed to</param>
    /// <param name="dataRetentionAction">The audit log action performed in relation with a data retention changed</param>
    /// <param name="logLevel">log levels</param>
    Task LogChangeInDays(UserDto user, int modifiedDays, DataRetentionAction dataRetentionAction, AuditLogLevel logLevel, CancellationToken cancellationToken = default);

}
