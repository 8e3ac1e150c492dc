/*
 * Refreshes the supported technologies of every workflow that the repository returns for a scan
 * pool id. The notification carries only that pool id. The handler loads the matching workflows,
 * takes their ids, and runs the refresh pipeline once per id, one id after another. A failure for
 * one workflow is logged with both the workflow id and the pool id, and the loop moves on. One
 * failing workflow therefore does not keep the rest from being refreshed.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Notifications")]
internal sealed class RefreshWorkflowsByScanPoolNotification : INotification
{
    public required string ScanPoolId { get; set; }
}

internal sealed class RefreshWorkflowsByScanPoolNotificationHandler : INotificationHandler<RefreshWorkflowsByScanPoolNotification>
{
    private readonly IWorkflowRepository _workflowRepository;
    private readonly IRefreshWorkflowSupportedTechnologiesPipeline _refreshPipeline;

    public RefreshWorkflowsByScanPoolNotificationHandler(IWorkflowRepository workflowRepository, IRefreshWorkflowSupportedTechnologiesPipeline refreshPipeline)
    {
        _workflowRepository = workflowRepository ?? throw new ArgumentNullException(nameof(workflowRepository));
        _refreshPipeline = refreshPipeline ?? throw new ArgumentNullException(nameof(refreshPipeline));
    }

    public async Task Handle(RefreshWorkflowsByScanPoolNotification notification, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var workflows = await _workflowRepository.GetAllByScanPoolId(notification.ScanPoolId, cancellationToken);
        // This lazy projection is enumerated once, by the loop below.
        var workflowIds = workflows.Select(workflow => workflow.Id);

        foreach (var workflowId in workflowIds)
        {
            // Every exception is caught here, including cancellation raised by the pipeline. After
            // each one the loop goes on to the next id.
            try
            {
                await _refreshPipeline.Handle(new RefreshWorkflowSupportedTechnologiesPipelineRequest
                {
                    WorkflowId = workflowId
                }, cancellationToken);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to refresh supported technologies for workflow {WorkflowId} in scan pool {ScanPoolId}",
                    workflowId,
                    notification.ScanPoolId);
            }
        }
    }
}
