/*
 * Exposes a single asynchronous Start call that observes the given cancellation token and yields
 * no result.
 */
namespace jalridex.mdss.workflowmanager.service;

internal interface IScanInstanceService
{
    Task Start(CancellationToken cancellationToken);
}
