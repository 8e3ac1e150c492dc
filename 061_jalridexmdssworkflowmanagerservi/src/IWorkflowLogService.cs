/*
 * Audit contract that records one workflow action with its handler result and the acting user.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal interface IWorkflowLogService
{
    Task LogAction(WorkflowLogDto workflow, WorkflowLogAction logAction, HandlerResponse response, UserInfo userInfo, CancellationToken cancellationToken = default);
}
