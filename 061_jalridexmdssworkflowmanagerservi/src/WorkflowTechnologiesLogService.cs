/*
 * Wraps an already assembled WorkflowTechnologiesLogDto in a log entry and awaits its publication
 * through the LogService base.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class WorkflowTechnologiesLogService : LogService, IWorkflowTechnologiesLogService
{
    public WorkflowTechnologiesLogService(
        IEventBusFactory eventBusFactory,
        IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    { }

    public async Task LogAction(WorkflowTechnologiesLogDto workflowTechnologiesLogDto, CancellationToken cancellationToken)
    {
        // Unlike the other log services here, this one takes no user or response, so the entry is
        // built from the DTO alone.
        await PublishAddLogEvent(WorkflowTechnologiesLog.CreateLog(workflowTechnologiesLogDto), cancellationToken);
    }
}
