/*
 * Replaces the remediation statistics stored for one scan workflow snapshot. The snapshot is read
 * from a cache to find its WorkflowStatisticsId. The request's projection is then converted into a
 * statistics entity tied to that ID and to the snapshot ID. The repository updates eleven
 * statistics fields plus the calculation time in that row, and the snapshot's cache entry is then
 * invalidated.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class UpdateStatisticsScanWorkflowSnapshotCommandHandler
    : IRequestHandler<UpdateStatisticsScanWorkflowSnapshotCommandRequest, UpdateStatisticsScanWorkflowSnapshotCommandResponse>
{
    private readonly IExtendedCachedProvider<ScanWorkflowSnapshotCacheDto, ScanWorkflowSnapshot>
        _scanWorkflowSnapshotCachedProvider;
    
    private readonly IWorkflowStatisticsRepository _workflowStatisticsRepository;
    
    public UpdateStatisticsScanWorkflowSnapshotCommandHandler(IWorkflowStatisticsRepository workflowStatisticsRepository,
        ICachedProviderFactory cachedProviderFactory)
    {
        _scanWorkflowSnapshotCachedProvider = cachedProviderFactory.CreateScanWorkflowSnapshotCachedProvider();
        _workflowStatisticsRepository = workflowStatisticsRepository ?? throw new System.ArgumentNullException(nameof(workflowStatisticsRepository));
    }

    public async Task<UpdateStatisticsScanWorkflowSnapshotCommandResponse> Handle(UpdateStatisticsScanWorkflowSnapshotCommandRequest request, CancellationToken cancellationToken)
    {
        var snapshot = await _scanWorkflowSnapshotCachedProvider.GetById(request.WorkflowSnapshotId, cancellationToken);
        // A missing snapshot and a snapshot without a statistics ID both end here as NotFound, and
        // nothing is written.
        if (snapshot?.WorkflowStatisticsId == null)
        {
            return new UpdateStatisticsScanWorkflowSnapshotCommandResponse
            {
                Result = mdcs.common.HandlerResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_NOT_FOUND",
                ResponseMessage = "Scan workflow snapshot not found"
            };
        }

        // Converts in two steps: projection to DTO using the snapshot, then DTO to entity with the
        // statistics and snapshot IDs.
        var statistics = request.RemediationsStatistics.ToWorkflowStatisticsDto(snapshot, request.WorkflowSnapshotId)
            .Convert(snapshot.WorkflowStatisticsId, snapshot.Id);
        // Sets each listed field on the existing row and stamps LastCalculatedStatisticsTime with
        // the current UTC time; the boolean result picks the response below.
        var updated = await _workflowStatisticsRepository.Update(snapshot.WorkflowStatisticsId, s => s
            .SetProperty(w => w.TaggingStatistics, statistics.TaggingStatistics)
            .SetProperty(w => w.KeepAllowedStatistics, statistics.KeepAllowedStatistics)
            .SetProperty(w => w.KeepBlockedStatistics, statistics.KeepBlockedStatistics)
            .SetProperty(w => w.KeepSanitizedStatistics, statistics.KeepSanitizedStatistics)
            .SetProperty(w => w.MovedAllowedStatistics, statistics.MovedAllowedStatistics)
            .SetProperty(w => w.MovedSanitizedStatistics, statistics.MovedSanitizedStatistics)
            .SetProperty(w => w.MovedBlockedStatistics, statistics.MovedBlockedStatistics)
            .SetProperty(w => w.CopyAllowedStatistics, statistics.CopyAllowedStatistics)
            .SetProperty(w => w.CopyBlockedStatistics, statistics.CopyBlockedStatistics)
            .SetProperty(w => w.DeleteAllowedStatistics, statistics.DeleteAllowedStatistics)
            .SetProperty(w => w.DeleteBlockedStatistics, statistics.DeleteBlockedStatistics)
            .SetProperty(w => w.LastCalculatedStatisticsTime, DateTime.UtcNow), cancellationToken);
        // Runs whether or not the update succeeded, so the next GetById rereads the snapshot
        // instead of serving the cached copy.
        await _scanWorkflowSnapshotCachedProvider.InvalidateEntry(snapshot.Id, cancellationToken);

        return new UpdateStatisticsScanWorkflowSnapshotCommandResponse
        {
            Result = updated ? mdcs.common.HandlerResponse.ResultType.Success : mdcs.common.HandlerResponse.ResultType.Error,
            ResponseKey = updated ? "REST_API_MSG_SUCCESS" : "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = updated ? "Successful request" : "An error occurred"
        };
    }
}
