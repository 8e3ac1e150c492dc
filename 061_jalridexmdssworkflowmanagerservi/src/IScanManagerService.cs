/*
 * Has only an asynchronous Start method that takes a cancellation token and returns a plain Task.
 */
namespace jalridex.mdss.workflowmanager.service;

internal interface IScanManagerService
{
    Task Start(CancellationToken cancellationToken);
}
