/*
 * Builds a remediation audit entry from a remediation, an optional workflow log, the acting user,
 * an action and a level, then awaits its publication through the LogService base.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.logging.client;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class RemediationLogService : LogService, IRemediationLogService
{
    public RemediationLogService(
        IEventBusFactory eventBusFactory,
        IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    { }

    public async Task LogAction(
        RemediationDto remediationDto,
        WorkflowLogDto? workflowLogDto,
        UserInfo userInfo,
        RemediationLog.RemediationLogAction action,
        AuditLogLevel logLevel,
        CancellationToken cancellationToken)
    {
        // A null workflow log is passed on unchanged to RemediationLog.CreateLog.
        await PublishAddLogEvent(RemediationLog.CreateLog(remediationDto, workflowLogDto, action, logLevel, userInfo), cancellationToken);
    }
}
