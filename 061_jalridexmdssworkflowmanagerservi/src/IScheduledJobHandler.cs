/*
 * One Handle call per scheduled job event, matching the bus's cleanup-job callback shape.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal interface IScheduledJobHandler
{
    Task Handle(ExecuteScheduledJobEvent message, CancellationToken cancellationToken);
}
