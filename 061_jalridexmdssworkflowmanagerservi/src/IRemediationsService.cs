/*
 * Exposes one asynchronous Start call that takes a cancellation token and returns no value.
 */
namespace jalridex.mdss.workflowmanager.service;

internal interface IRemediationsService
{
    Task Start(CancellationToken cancellationToken);
}
