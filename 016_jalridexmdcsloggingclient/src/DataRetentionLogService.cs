/*
 * Records changes to data retention as DataRetentionLog entries. In both methods the caller
 * chooses the level, and the entry then goes to the inherited PublishAddLogEvent.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Logs all events related to data retention settings
/// </summary>
public sealed class DataRetentionLogService(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider) : LogService(eventBusFactory, eventBusTenantProvider), IDataRetentionLogService
{
    public async Task LogEnableDisable(UserDto user, bool isEnabled, AuditLogLevel logLevel, CancellationToken cancellationToken = default)
    {
        // A true flag maps to EnableReportRetention and false to DisableReportRetention. The day
        // count is passed as 0 because a toggle carries no number of days.
        await PublishAddLogEvent(DataRetentionLog.CreateLog(
            isEnabled ? DataRetentionLog.DataRetentionAction.EnableReportRetention : DataRetentionLog.DataRetentionAction.DisableReportRetention,
            user,
            logLevel,
            0), cancellationToken);
    }

    public async Task LogChangeInDays(UserDto user, int modifiedDays, DataRetentionLog.DataRetentionAction dataRetentionAction,
        AuditLogLevel logLevel, CancellationToken cancellationToken = default)
    {
        // Here the caller chooses the action, and modifiedDays is passed through unchanged; for
        // example, 30 is logged as 30.
        var log = DataRetentionLog.CreateLog(dataRetentionAction, user, logLevel, modifiedDays);

        await PublishAddLogEvent(log, cancellationToken);
    }
}
