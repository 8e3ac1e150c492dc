/*
 * Declares a single Start operation for the workflow service, cancellable by token.
 */
namespace jalridex.mdss.workflowmanager.service
{
    internal interface IWorkflowService
    {
        Task Start(CancellationToken cancellationToken);
    }
}
