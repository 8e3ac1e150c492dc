/*
 * Declares one asynchronous call that records a workflow technologies log entry.
 */
namespace jalridex.mdss.workflowmanager.service
{
    internal interface IWorkflowTechnologiesLogService
    {
        Task LogAction(WorkflowTechnologiesLogDto workflowTechnologiesLogDto, CancellationToken cancellationToken);
    }
}
