/*
 * Finalizes a scan when a scanning-state change arrives. It loads the scan and its storage, stamps
 * StopTime, and builds an EF Core property-update expression alongside matching in-memory changes.
 * For Finished or Stopped, it writes a day-long Finished-Scan hash cache entry, applies the
 * update, invalidates the cached ScanDto, triggers statistics orchestration and logs the process
 * status. Stopped also clears RealTimeIsEnabled and notifies other services. The updates, hash
 * service and early log info then go to HandleFailedScanAndEmptyFolders, whose response is
 * returned after a completed-fanout event is published.
 */
using System.Linq.Expressions;
using MediatR;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal sealed partial class ScanCompletedCommandHandler : IRequestHandler<ScanCompletedCommandRequest, ScanCompletedCommandResponse>
{
    /// <summary>
    /// Built in the constructor by the factory rather than injected directly.
    /// </summary>
    private readonly IExtendedCachedProvider<ScanWorkflowSnapshotCacheDto, ScanWorkflowSnapshot> _scanWorkflowSnapshotCachedProvider;
    private readonly ICacheServiceFactory _cacheServiceFactory;
    private readonly IScanRepository _scanRepository;
    private readonly IScanWorkflowSnapshotRepository _scanWorkflowSnapshotRepository;
    private readonly IEventBusService _eventBusService;
    private readonly IProcessLogService _processLogService;
    private readonly IScanLogService _scanLogService;
    private readonly IReadCachedProvider<NewStorage> _storageCachedProvider;
    private readonly ICachedProvider<ScanDto> _scanCachedProvider;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public ScanCompletedCommandHandler(IScanRepository scanRepository, IEventBusService eventBusService, IProcessLogService processLogService, IScanLogService scanLogService,
        IScanWorkflowSnapshotRepository scanWorkflowSnapshotRepository, ICachedProviderFactory cachedProviderFactory, ICacheServiceFactory cacheServiceFactory,
        IReadCachedProvider<NewStorage> storageCachedProvider, ICachedProvider<ScanDto> scanCachedProvider, IEventBusTenantProvider eventBusTenantProvider)
    {
        // A null cachedProviderFactory throws before CreateScanWorkflowSnapshotCachedProvider is
        // called; the other dependencies are null-checked the same way.
        _scanWorkflowSnapshotCachedProvider = (cachedProviderFactory ?? throw new ArgumentNullException(nameof(cachedProviderFactory))).CreateScanWorkflowSnapshotCachedProvider();
        _cacheServiceFactory = cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory));
        _scanRepository = scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));
        _scanWorkflowSnapshotRepository = scanWorkflowSnapshotRepository ?? throw new ArgumentNullException(nameof(scanWorkflowSnapshotRepository));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
        _scanLogService = scanLogService ?? throw new ArgumentNullException(nameof(scanLogService));
        _storageCachedProvider = storageCachedProvider ?? throw new ArgumentNullException(nameof(storageCachedProvider));
        _scanCachedProvider = scanCachedProvider ?? throw new ArgumentNullException(nameof(scanCachedProvider));
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
    }

    public async Task<ScanCompletedCommandResponse> Handle(ScanCompletedCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Scan? scan = await _scanRepository.GetById(request.ScanId, cancellationToken);

        // A missing scan is logged as an error and returns NotFound before anything is changed or
        // published.
        if (scan is null)
        {
            Log.Error("Failed to complete scan with id {ScanId}", request.ScanId);

            return new ScanCompletedCommandResponse
            {
                ResponseMessage = "We were unable to retrieve the Scan. It could not be found.", Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_NOT_FOUND"
            };
        }

        // This is set only on the in-memory entity here. It is persisted through the StopTime
        // update below and is lost if the storage lookup fails.
        scan.StopTime = DateTime.UtcNow;

        var storage = await _storageCachedProvider.GetById(scan.StorageId, cancellationToken);

        // Without its storage, the handler returns Failure and skips the update, the fanout event
        // and HandleFailedScanAndEmptyFolders.
        if (storage == null)
        {
            return new ScanCompletedCommandResponse { Result = HandlerResponse.ResultType.Failure, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" };
        }

        // Captured after StopTime is set but before ScanningState and DiscoveryState change.
        TemplateLog? scanTemplateLog = scan.GetLogInfo();
        // Starts as the identity setter chain, and each Combine adds setters. For example, a
        // Finished request ends with ScanningState, StopTime and DiscoveryState =
        // FinishedScanning.
        Expression<Func<SetPropertyCalls<Scan>, SetPropertyCalls<Scan>>> updates = calls => calls;
        updates = updates.Combine(ScanUpdateDefinitions.ScanningState(request.ScanningState));
        updates = updates.Combine(ScanUpdateDefinitions.StopTime(scan.StopTime));

        ICacheHashService cacheHashService = _cacheServiceFactory.CreateHashService();

        // In-memory fields are kept in step with the updates so that ToScanDto below reflects the
        // new state.
        scan.ScanningState = request.ScanningState;

        if (request.ScanningState == ScanningState.Finished)
        {
            updates = updates.Combine(ScanUpdateDefinitions.DiscoveryState(DiscoveryState.FinishedScanning));

            scan.DiscoveryState = DiscoveryState.FinishedScanning;

            // The hash entry, keyed by scan id and ExecutionId, is written before the row update
            // and expires one day after being set.
            await cacheHashService.Set($"Finished-Scan-{scan.Id}-{scan.ExecutionId}", scan.ToScanDto(),
                new CacheOptions { ExpirationType = ExpirationType.Relative, ExpirationTimeSpan = TimeSpan.FromDays(1) }, cancellationToken);

            await _scanRepository.Update(scan.Id, updates, cancellationToken);
            // Invalidation follows the Update, so the cached ScanDto is dropped only after the row
            // has changed.
            await _scanCachedProvider.InvalidateEntry(scan.Id, cancellationToken);
            await TriggerStatisticsOrchestration(scan.Id, scan.ScanType, cancellationToken);
            await _processLogService.LogProcessStatus(storage, scan.ToScanDto(), ProcessActionType.Completed, cancellationToken);
        }

        // At most one of the Finished and Stopped blocks runs. Any other state skips both, leaving
        // updates with only ScanningState and StopTime.
        if (request.ScanningState == ScanningState.Stopped)
        {
            // The Rtp disable is added to the same updates and saved by the Update below. The Rtp
            // audit log and the graph-subscription Delete event are sent before that write.
            if (scan.RealTimeIsEnabled)
            {
                updates = updates.Combine(ScanUpdateDefinitions.RtpStatus(false));
                await _scanLogService.LogRtpAction(scan, null, RtpScanLog.RtpScanAction.Disabled, request.UserInfo, new StorageDto(storage), AuditLogLevel.Forensics, cancellationToken);
                await _eventBusService.PublishGraphSubscriptionEvent(new GraphSubscriptionEvent { ScanId = scan.Id, ActionType = GraphSubscriptionActionType.Delete, TenantId = _eventBusTenantProvider.TenantId }, cancellationToken);
                scan.RealTimeIsEnabled = false;
            }

            updates = updates.Combine(ScanUpdateDefinitions.DiscoveryState(DiscoveryState.Stopped));

            scan.DiscoveryState = DiscoveryState.Stopped;

            // Uses the same Finished-Scan key prefix as the Finished branch.
            await cacheHashService.Set($"Finished-Scan-{scan.Id}-{scan.ExecutionId}", scan.ToScanDto(),
                new CacheOptions { ExpirationType = ExpirationType.Relative, ExpirationTimeSpan = TimeSpan.FromDays(1) }, cancellationToken);

            await _scanRepository.Update(scan.Id, updates, cancellationToken);
            await _scanCachedProvider.InvalidateEntry(scan.Id, cancellationToken);
            await TriggerStatisticsOrchestration(scan.Id, scan.ScanType, cancellationToken);
            // Unlike Finished, a stop also publishes a ScanStoppedEvent for other services.
            await NotifyOtherServiceOfScanStopped(request.ScanId, cancellationToken);
            await _processLogService.LogProcessStatus(storage, scan.ToScanDto(), ProcessActionType.Stopped, cancellationToken);
        }

        // Its response, not a fixed Success, becomes the handler's result.
        ScanCompletedCommandResponse handleFailedScanAndEmptyFoldersResponse =
            await HandleFailedScanAndEmptyFolders(request, updates, scan, cacheHashService, storage, scanTemplateLog, cancellationToken);

        // Published for every request that gets this far, whatever ScanningState it carries.
        await _eventBusService.PublishScanCompletedFanoutEvent(new ScanCompletedFanoutEvent { ScanId = scan.Id, TenantId = _eventBusTenantProvider.TenantId }, cancellationToken);

        return handleFailedScanAndEmptyFoldersResponse;
    }

    /// <summary>
    /// Checks cancellation before publishing, so a cancelled token throws instead of sending the
    /// event.
    /// </summary>
    private async Task NotifyOtherServiceOfScanStopped(string scanId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await _eventBusService.PublishStopScanEvent(new ScanStoppedEvent { ScanId = scanId, TenantId = _eventBusTenantProvider.TenantId }, cancellationToken);
    }

    private async Task TriggerStatisticsOrchestration(string scanId, ScanType scanType, CancellationToken cancellationToken)
    {
        // Requests a report without a stats refresh, and each call gets a new version-7 Guid as
        // its StatisticsIdentifier.
        await _eventBusService.PublishTriggerStatisticsOrchestrationEvent(new TriggerStatisticsOrchestrationEvent
        {
            ScanId = scanId, ScanType = scanType, ShouldGenerateReport = true, ShouldRefreshStats = false, StatisticsIdentifier = Guid.CreateVersion7().ToString(), TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);
    }
}
