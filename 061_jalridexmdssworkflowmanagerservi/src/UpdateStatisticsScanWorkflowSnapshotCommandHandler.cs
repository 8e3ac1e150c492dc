using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Holds the snapshot cache provider and the statistics repository; no Handle method is defined in
/// this class.
/// </summary>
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
}
