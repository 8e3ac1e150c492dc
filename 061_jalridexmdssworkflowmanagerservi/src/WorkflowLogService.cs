/*
 * Records workflow actions: each call builds a WorkflowLog entry from the workflow, the action,
 * the handler response and the user, then awaits the inherited PublishAddLogEvent.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class WorkflowLogService : LogService, IWorkflowLogService
{
    public WorkflowLogService(
        IEventBusFactory eventBusFactory,
        IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    { }

    public async Task LogAction(
        WorkflowLogDto workflow,
        WorkflowLogAction logAction,
        HandlerResponse response,
        UserInfo userInfo,
        CancellationToken cancellationToken = default)
    {
        // The token defaults to none, so publishing cannot be cancelled unless the caller supplies
        // one.
        await PublishAddLogEvent(WorkflowLog.CreateLog(workflow, logAction, response, userInfo), cancellationToken);
    }
}
