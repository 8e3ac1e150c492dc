/*
 * Offers one asynchronous Start entry point with a cancellation token and no return value.
 */
namespace jalridex.mdss.workflowmanager.service;

internal interface IScanPoolService
{
    Task Start(CancellationToken cancellationToken);
}
