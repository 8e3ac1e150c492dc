/*
 * Publishes audit entries for scan schedule activity through the PublishAddLogEvent method
 * inherited from LogService. Both methods build a ScanScheduleLog whose action and audit level are
 * chosen by the caller, so nothing here decides whether an entry counts as a failure.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.logging.client;

public sealed class ScanScheduleLogService : LogService, IScanScheduleLogService
{
    public ScanScheduleLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    { }

    public async Task LogScanSchedule(UserInfo user, NewStorage storage, WorkflowDto workflow, ScheduledScanDto scanSchedule,
        ScanScheduleLogAction logAction, AuditLogLevel auditLogLevel, CancellationToken cancellationToken = default)
    {
        var log = ScanScheduleLog.CreateLog(user, storage, workflow, scanSchedule, logAction, auditLogLevel);
        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogSkipScanSchedule(NewStorage storage, WorkflowDto workflow, ScheduledScanDto scanSchedule,
       ScanScheduleLogAction logAction, AuditLogLevel auditLogLevel, CancellationToken cancellationToken = default)
    {
        // Passes null as the user, so the entry carries no user; otherwise it matches
        // LogScanSchedule.
        var log = ScanScheduleLog.CreateLog(null, storage, workflow, scanSchedule, logAction, auditLogLevel);
        await PublishAddLogEvent(log, cancellationToken);
    }
}
