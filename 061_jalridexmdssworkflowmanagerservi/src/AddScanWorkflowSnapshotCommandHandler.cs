/*
 * Records a new workflow snapshot for a scan. The snapshot freezes the workflow, storage and
 * account, and for concurrent workflows the scan pool state, then gets a new statistics record
 * attached. Handle checks four things in order: the scan exists, an RTP scan with a running
 * snapshot is already covered, the cached workflow exists, and for concurrent workflows the
 * primary and any failover pool resolve. AddScanWorkflowSnapshot then builds and writes the
 * snapshot and records distribution metrics. AddStatisticsForSnapshot adds a statistics row and
 * links its id back onto the snapshot. Any lookup miss gives the same not-found response, and any
 * write failure gives a Failure response.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.optel;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;


internal sealed class AddScanWorkflowSnapshotCommandHandler : IRequestHandler<AddScanWorkflowSnapshotCommandRequest, AddScanWorkflowSnapshotCommandResponse>
{
    private readonly ICachedProvider<WorkflowCacheDto> _workflowCachedProvider;
    /// <summary>
    /// Used twice per request: to add the snapshot, and then to set its WorkflowStatisticsId once
    /// the statistics row exists.
    /// </summary>
    private readonly IExtendedCachedProvider<ScanWorkflowSnapshotCacheDto, ScanWorkflowSnapshot> _scanWorkflowSnapshotCachedProvider;
    private readonly IScanRepository _scanRepository;

    private readonly IMetricsService _metricsService;

    /// <summary>
    /// Only read from here, for the primary and failover pools of concurrent workflows.
    /// </summary>
    private readonly IReadCachedProvider<ScanPoolDto> _scanPoolCachedProvider;
    private readonly IScanWorkflowSnapshotRepository _scanWorkflowSnapshotRepository;
    private readonly IWorkflowStatisticsRepository _workflowStatisticsRepository;

    public AddScanWorkflowSnapshotCommandHandler(
        IScanRepository scanRepository,
        IScanWorkflowSnapshotRepository scanWorkflowSnapshotRepository,
        ICachedProviderFactory cachedProviderFactory,
        IReadCachedProvider<ScanPoolDto> scanPoolCachedProvider,
        IMetricsService metricsService,
        IWorkflowStatisticsRepository workflowStatisticsRepository)
    {
        this._scanPoolCachedProvider = scanPoolCachedProvider;
        // Both providers come from the factory rather than being injected directly.
        _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
        _scanWorkflowSnapshotCachedProvider = cachedProviderFactory.CreateScanWorkflowSnapshotCachedProvider();

        _scanRepository = scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));
        _metricsService = metricsService ?? throw new ArgumentNullException(nameof(metricsService));
        _scanWorkflowSnapshotRepository = scanWorkflowSnapshotRepository ?? throw new ArgumentNullException(nameof(scanWorkflowSnapshotRepository));
        _workflowStatisticsRepository = workflowStatisticsRepository ?? throw new ArgumentNullException(nameof(workflowStatisticsRepository));
    }

    public async Task<AddScanWorkflowSnapshotCommandResponse> Handle(AddScanWorkflowSnapshotCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked once before any lookup; after that it depends on the token
        // passed down to each call.
        cancellationToken.ThrowIfCancellationRequested();

        var scan = await _scanRepository.GetById(request.ScanId, cancellationToken);
        if (scan is null)
        {
            Log.Error("Scan not found: {ScanId}", request.ScanId);
            return GetNotFoundResponse();
        }

        // Only RTP scans get this check. If a running snapshot already exists, the request is
        // treated as done: it returns Success without loading the workflow or writing anything.
        // Other scan types go straight on to add a snapshot, with no existing-snapshot check here.
        if (scan.ScanType == ScanType.Rtp)
        {
            var runningSnapshot = await _scanWorkflowSnapshotRepository.GetRunningByScanId(scan.Id, cancellationToken);
            if(runningSnapshot is not null)
            {
                return new AddScanWorkflowSnapshotCommandResponse
                {
                    Result = HandlerResponse.ResultType.Success
                };
            }
        }

        // The workflow is loaded after the RTP check, so an RTP scan with a running snapshot
        // succeeds even when WorkflowId is unknown.
        var workflow = await _workflowCachedProvider.GetById(request.WorkflowId, cancellationToken);
        if (workflow is null)
        {
            Log.Error("Workflow id ({WorkflowId}) not found for scan id {ScanId}", request.WorkflowId, request.ScanId);
            return GetNotFoundResponse();
        }

        ScanPoolDto? failOverScanPool = null;
        ScanPoolDto? scanPool = null;

        // Only concurrent workflows use pools. For any other flow, both pools stay null and the
        // snapshot carries no pool data.
        if (workflow.ScanProcessFlow == ScanProcessFlowDto.Concurrent)
        {
            // The ! only silences the nullable warning. The code relies on a concurrent workflow
            // having a ScanPoolId.
            scanPool = await _scanPoolCachedProvider.GetById(workflow.ScanPoolId!, cancellationToken);
            if (scanPool is null)
            {
                Log.Error("Scan pool id ({ScanPoolId}) not found for scan id {ScanId}", workflow.ScanPoolId, request.ScanId);
                return GetNotFoundResponse();
            }

            // A failover pool is optional, but a configured failover id that does not resolve
            // fails the whole request.
            if (workflow.FailOverScanPoolId is not null)
            {
                failOverScanPool = await _scanPoolCachedProvider.GetById(workflow.FailOverScanPoolId, cancellationToken);
                if (failOverScanPool is null)
                {
                    Log.Error("Scan pool id ({ScanPoolId}) not found for scan id {ScanId}", workflow.FailOverScanPoolId, request.ScanId);
                    return GetNotFoundResponse();
                }
            }
        }

        // A false result can come from the snapshot add or from the statistics step. In the second
        // case the snapshot has already been written, and nothing here removes it.
        if (await AddScanWorkflowSnapshot(request, workflow, scanPool, failOverScanPool, cancellationToken) == false)
        {
            return new AddScanWorkflowSnapshotCommandResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_ADD_SCAN_SNAPSHOT_FAILED",
                ResponseMessage = "We were unable to create the provided workflow."
            };
        }

        return new AddScanWorkflowSnapshotCommandResponse
        {
            Result = HandlerResponse.ResultType.Success
        };
    }

    /// <summary>
    /// Returns true only when all three writes succeed: snapshot add, statistics add, and the
    /// update that links them. Metrics are recorded only after the snapshot add succeeds.
    /// </summary>
    private async Task<bool> AddScanWorkflowSnapshot(
        AddScanWorkflowSnapshotCommandRequest request,
        WorkflowCacheDto workflow,
        ScanPoolDto? scanPool,
        ScanPoolDto? failOverScanPool,
        CancellationToken cancellationToken)
    {
        // Non-concurrent flows keep this all-null instance, so every pool and instance snapshot
        // field ends up null.
        var scanPoolData = ScanPoolData.Empty;

        List<ScanInstanceDto>? scanInstances = null;
        List<ScanInstanceDto>? failOverScanInstances = null;
        ScanPoolDto? scanPoolDto = null;
        ScanPoolDto? failOverScanPoolDto = null;

        if (workflow.ScanProcessFlow == ScanProcessFlowDto.Concurrent)
        {
            // ToList builds new lists for the snapshot rather than holding the cached pool's own
            // collection. A null pool or null instance collection gives null.
            scanInstances = scanPool?.ScanInstances?.ToList();
            failOverScanInstances = failOverScanPool?.ScanInstances?.ToList();
            // Handle guarantees scanPool is non-null here. failOverScanPool is still null when no
            // failover id is configured, despite the !.
            scanPoolDto = scanPool!;
            failOverScanPoolDto = failOverScanPool!;

            scanPoolData = new ScanPoolData(scanInstances, failOverScanInstances, scanPoolDto, failOverScanPoolDto);
        }

        // The pools are passed twice: directly for the id fields, and inside scanPoolData for the
        // snapshot fields. For concurrent flows these are the same objects.
        var scanWorkflowSnapshot = CreateScanWorkflowSnapshot(request, workflow, scanPool, failOverScanPool, scanPoolData);

        // Returning here skips both the metrics and the statistics.
        if (!await _scanWorkflowSnapshotCachedProvider.ExecuteAddCommand(scanWorkflowSnapshot, cancellationToken))
        {
            return false;
        }

        if (workflow.ScanProcessFlow == ScanProcessFlowDto.Concurrent)
        {
            // Only the primary pool's id and instance ids are reported; the failover pool does not
            // appear in these metrics.
            _metricsService.Record(() => _metricsService.RecordScanDistributionMetrics(
                scanInstances?.Select(t => t.Id).ToList(),
                scanPool?.Id,
                null));
        }

        return await AddStatisticsForSnapshot(scanWorkflowSnapshot, cancellationToken);
    }

    private static ScanWorkflowSnapshot CreateScanWorkflowSnapshot(AddScanWorkflowSnapshotCommandRequest request, WorkflowCacheDto workflow, ScanPoolDto? scanPool, ScanPoolDto? failOverScanPool, ScanPoolData scanPoolData)
    {
        // Guid.CreateVersion7 gives time-ordered ids. StartTimestamp converts ScanStartTime to
        // UTC; a value of Unspecified kind is treated as local time. It is then stored as whole
        // Unix seconds, dropping fractions. StopTimestamp 0 marks the snapshot as open, which the
        // delete handler reads as still running. The statistics snapshot starts with only
        // LastCalculatedStatisticsTime set.
        return new ScanWorkflowSnapshot
        {
            Id = Guid.CreateVersion7().ToString(),
            ScanId = request.ScanId,
            StorageId = request.Storage.Id,
            AccountId = request.Storage.AccountId,
            StorageSnapshot = request.Storage,
            AccountSnapshot = request.Account,
            WorkflowId = workflow.Id,
            ScanPoolId = scanPool?.Id,
            FailoverScanPoolId = failOverScanPool?.Id,
            WorkflowStatisticsSnapshot = new WorkflowStatisticsDto
            {
                LastCalculatedStatisticsTime = DateTime.UtcNow
            },

            WorkflowSnapshot = WorkflowConverter.ConvertCacheToDto(workflow, scanPoolData.ScanPoolDto, scanPoolData.FailOverScanPoolDto),
            ScanPoolSnapshot = scanPoolData.ScanPoolDto,
            FailOverScanPoolSnapshot = scanPoolData.FailOverScanPoolDto,
            ScanInstancesSnapshot = scanPoolData.ScanInstances,
            FailOverScanInstancesSnapshot = scanPoolData.FailOverScanInstances,
            StartTimestamp = new DateTimeOffset(request.ScanStartTime.ToUniversalTime()).ToUnixTimeSeconds(),
            StopTimestamp = 0,
            RealTimeStartDate = request.RealTimeStartDate
        };
    }

    /// <summary>
    /// The &amp;&amp; short-circuits, so if the statistics row cannot be added, the snapshot's
    /// WorkflowStatisticsId is never set. The row is created first because the update writes its id
    /// onto the snapshot. CreatedAt and LastUpdated come from two separate UtcNow reads, so they
    /// can differ slightly.
    /// </summary>
    private async Task<bool> AddStatisticsForSnapshot(ScanWorkflowSnapshot scanWorkflowSnapshot, CancellationToken cancellationToken)
    {
        var workflowStatistics = new WorkflowStatistics
        {
            Id = Guid.CreateVersion7().ToString(),
            ScanWorkflowSnapshotId = scanWorkflowSnapshot.Id,
            CreatedAt = DateTime.UtcNow,
            LastUpdated = DateTime.UtcNow
        };

        return await _workflowStatisticsRepository.Add(workflowStatistics, cancellationToken)
               && await _scanWorkflowSnapshotCachedProvider.ExecuteUpdateCommand(scanWorkflowSnapshot.Id,
                   calls => calls.SetProperty(s => s.WorkflowStatisticsId, workflowStatistics.Id), cancellationToken);
    }

    /// <summary>
    /// Groups the four pool-related values copied into a snapshot, so one instance can stand for
    /// the concurrent case and Empty for the rest.
    /// </summary>
    private sealed record ScanPoolData(
        List<ScanInstanceDto>? ScanInstances,
        List<ScanInstanceDto>? FailOverScanInstances,
        ScanPoolDto? ScanPoolDto,
        ScanPoolDto? FailOverScanPoolDto)
    {
        public static readonly ScanPoolData Empty = new(null, null, null, null);
    }

    /// <summary>
    /// Shared by the scan, workflow and pool misses, so the key and message always mention the
    /// scan. Only the log line tells which lookup failed.
    /// </summary>
    private static AddScanWorkflowSnapshotCommandResponse GetNotFoundResponse() =>
        new()
        {
            Result = HandlerResponse.ResultType.ResultFailedNotFound,
            ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_NOT_FOUND",
            ResponseMessage = "We were unable to retrieve the Scan. It could not be found."
        };
}
