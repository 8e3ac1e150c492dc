/*
 * Turns scan events into audit log entries and awaits each one's publication through the
 * LogService base, which receives the event bus factory and tenant provider from the constructor.
 * Ordinary scan actions and RtpScanLog actions use separate log types.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ScanLogService : LogService, IScanLogService
{
    public ScanLogService(
        IEventBusFactory eventBusFactory,
        IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    { }

    /// <summary>
    /// Workflow and storage default to null, so callers can log a scan action without them;
    /// CreateLog receives those nulls as given.
    /// </summary>
    public async Task LogAction(
        Scan scan,
        ScanLogAction logAction,
        HandlerResponse response,
        UserInfo userInfo,
        WorkflowDto? workflow = null,
        StorageDto? storage = null,
        CancellationToken cancellationToken = default)
    {
        await PublishAddLogEvent(ScanLog.CreateLog(scan, logAction, response, userInfo, workflow, storage), cancellationToken);
    }

    /// <summary>
    /// Unlike LogAction, this method requires storage, takes the audit level from the caller, and
    /// puts the configure request into the entry.
    /// </summary>
    public async Task LogRtpAction(
        Scan scan,
        ConfigureRtpScanCommandRequest configureRtpScanCommandRequest,
        RtpScanLog.RtpScanAction logAction,
        UserInfo userInfo,
        StorageDto storage,
        AuditLogLevel auditLogLevel,
        CancellationToken cancellationToken = default)
    {
        await PublishAddLogEvent(RtpScanLog.CreateLog(scan, configureRtpScanCommandRequest, logAction, storage, userInfo, auditLogLevel), cancellationToken);
    }
}
