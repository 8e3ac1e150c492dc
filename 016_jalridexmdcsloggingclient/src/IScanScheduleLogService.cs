using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Audit contract for scan schedules. The log action argument distinguishes add, update and delete
/// within one method, so every caller must pass the action that actually happened. The skip event
/// has no user because a skipped scheduled run is not user-initiated. Both methods take the audit
/// level from the caller rather than deriving it, so a caller that passes the wrong level mislabels
/// the entry.
/// </summary>
public interface IScanScheduleLogService
{
    /// <summary>
    /// Logs the event when a scan schedule is added/updated or deleted.
    /// </summary>
    /// <param name="user">User who is performing the action</param>
    /// <param name="storage">Storage related to the scan schedule</param>
    /// <param name="workflow">Workflow related to the scan schedule</param>
    /// <param name="scanSchedule">The created/updated/deleted scan schedule</param>
    Task LogScanSchedule(mdss.eventbus.common.UserInfo user, NewStorage storage, WorkflowDto workflow, ScheduledScanDto scanSchedule, ScanScheduleLogAction logAction, AuditLogLevel auditLogLevel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event when a scheduled scan is skipped.
    /// </summary>
    /// <param name="storage">Storage</param>
    /// <param name="workflow">Workflow</param>
    /// <param name="scanSchedule">Skipped scheduled scan</param>
    /// <param name="logAction">Log action</param>
    Task LogSkipScanSchedule(NewStorage storage, WorkflowDto workflow, ScheduledScanDto scanSchedule, ScanScheduleLogAction logAction, AuditLogLevel auditLogLevel, CancellationToken cancellationToken = default);
}
