/*
 * Audit-logging contract for remediations: one call records an action on a remediation together
 * with workflow and user context at a chosen audit level.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal interface IRemediationLogService
{
    Task LogAction(RemediationDto remediationDto,
                   WorkflowLogDto workflowLogDto,
                   UserInfo userInfo,
                   RemediationLog.RemediationLogAction action,
                   AuditLogLevel logLevel,
                   CancellationToken cancellationToken);
}
