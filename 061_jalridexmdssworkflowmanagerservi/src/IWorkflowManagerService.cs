/*
 * Declares one startup hook that takes a token to cancel the start.
 */
namespace jalridex.mdss.workflowmanager.service
{
    internal interface IWorkflowManagerService
    {
        Task OnStarted(CancellationToken cancellationToken);
    }
}
