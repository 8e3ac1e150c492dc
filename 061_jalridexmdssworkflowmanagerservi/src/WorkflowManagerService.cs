/*
 * Starts the workflow manager's five services in a fixed order when the host starts. Each Start is
 * awaited before the next begins, so a service starts only after the one before it has finished
 * starting. An exception from any Start stops the remaining services from starting.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class WorkflowManagerService : IWorkflowManagerService
{
    private readonly IWorkflowService _workflowService;
    private readonly IScanManagerService _scanService;
    private readonly IRemediationsService _remediationsService;
    private readonly IScanInstanceService _scanInstanceService;
    private readonly IScanPoolService _scanPoolService;

    public WorkflowManagerService(IWorkflowService workflowService,
        IScanManagerService scanService,
        IRemediationsService remediationsService,
        IScanInstanceService scanInstanceService,
        IScanPoolService scanPoolService)
    {
        _workflowService = workflowService;
        _scanService = scanService;
        _remediationsService = remediationsService;
        _scanInstanceService = scanInstanceService;
        _scanPoolService = scanPoolService;
    }

    public async Task OnStarted(CancellationToken cancellationToken)
    {
        // Cancellation is checked once up front, and the token is then passed to each Start call.
        cancellationToken.ThrowIfCancellationRequested();
        await _workflowService.Start(cancellationToken);
        await _scanService.Start(cancellationToken);
        await _remediationsService.Start(cancellationToken);
        await _scanInstanceService.Start(cancellationToken);
        await _scanPoolService.Start(cancellationToken);
    }
}
