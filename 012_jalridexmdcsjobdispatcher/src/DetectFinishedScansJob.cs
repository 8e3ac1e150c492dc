/*
 * Periodically decides which manual and collective scans have fully finished, and publishes a
 * scan-completed event for each. A candidate is a scan that is still scanning but whose discovery
 * is done. Execute fetches the candidates over RPC, and ProcessScansBatch isolates failures to a
 * single scan. UpdateScan runs its checks in a fixed order: throttle flag, remaining discovery
 * cache keys or a discovery marker, pending files, then pending archives and external processing
 * when the environment switches enable them. Any check that finds work left returns early, so the
 * scan is looked at again on a later run. Collective scans also get their schedule's last scan
 * time updated before the event is sent.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;
using ScanDto = jalridex.mdss.core.infrastructure.ScanDto;
using jalridex.mdss.caching;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class DetectFinishedScansJob(
    IFileRepository fileRepository,
    IEventBusService eventBusService,
    ICacheServiceFactory cacheServiceFactory,
    IMediator mediator,
    ITenantProvider tenantProvider,
    IEventBusTenantProvider eventBusTenantProvider) : MultiTenantJob(mediator, tenantProvider), IDetectFinishedScansJob
{
    private readonly ICacheHashService cacheHashService = cacheServiceFactory.CreateHashService();
    /// <summary>
    /// Each prefix is joined with the scan id. The notified key records that the
    /// external-processing event was sent, and the pending key records that external work is still
    /// outstanding.
    /// </summary>
    private const string ExternalProcessingNotifiedPrefix = "ExternalProcessingNotified-";
    private const string ExternalProcessingPendingPrefix = "ExternalProcessingPending-";

    protected override bool UseSemaphore => true;
    /// <summary>
    /// The poll period is a fixed five seconds, unlike the configurable period of the discovery
    /// jobs.
    /// </summary>
    protected override TimeSpan RunInterval => TimeSpan.FromSeconds(5);
    protected override string JobName => "DetectFinishedScansJob";

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using (TimeMeasure.Start(GetJobTemplateLog()))
        {
            await Execute(cancellationToken);
        }
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var response = await eventBusService.PublishGetAllPaginatedScansRpcEvent(new GetScanEvent
        {
            Filter = new GetScanEventFilter
            {
                ScanType = [ScanType.Manual, ScanType.Collective],
                ScanningState = [ScanningState.Scanning],
                DiscoveryState = [DiscoveryState.Done]
            },
            QueryToCall = GetScanQueryToCall.GetByEventFilter,
            TenantId = eventBusTenantProvider.TenantId
        }, cancellationToken);

        if (response.Result != RpcResponse.ResultType.Ok || response.Scans is null)
        {
            Log.Error("Failed to get scans for detecting finished jobs");
            return;
        }
        try
        {
            await ProcessScansBatch(response.Scans, cancellationToken);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Error(e, "Failed to process batch");
        }
    }

    private async Task ProcessScansBatch(IEnumerable<ScanDto> scans, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        foreach (var scan in scans)
        {
            try
            {
                await UpdateScan(scan, cancellationToken);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Log.Error(e, "Failed to process scan's batch; ScanId {ScanId}", scan.Id);
            }
        }
    }
    
    private async Task UpdateScan(ScanDto scan, CancellationToken cancellationToken)
    {
        var isItThrottled =
            await cacheHashService.Get<bool?>("ScanId-" + scan.Id + "-Throttled", cancellationToken);
        // Only the presence of a value is tested, so a stored true or false both count as
        // throttled.
        if (isItThrottled.HasValue)
        {
            Log.Information("Scan {ScanId} is still running: throttled", scan.Id);
            return;
        }

        var anyfoldersInCache = await cacheHashService
            .AnyKeysByPattern(scan.GetDiscoveryScanPattern() ?? "", cancellationToken);
        var discoveringJobRunning = await cacheHashService
            .Get<string>($"{scan.GetDiscoveryScanPattern()}-{scan.ScanType}", cancellationToken);
        // Either remaining keys under the scan prefix or a non-null marker stored under that
        // prefix plus the scan type means discovery work is still in progress.
        if (anyfoldersInCache || discoveringJobRunning != null)
        {
            Log.Information("Scan {ScanId} is still running: discovery not completed (anyfoldersInCache {AnyfoldersInCache}, discoveringJobRunning {DiscoveringJobRunning})", 
                scan.Id, 
                anyfoldersInCache,
                discoveringJobRunning);
            return;
        }
        if(await HasPendingFiles(scan.Id, cancellationToken))
        {
            Log.Information("Scan {ScanId} is still running: has pending files", scan.Id);
            return;
        }
        // Because of short-circuit evaluation, the archive lookup runs only when the switch is on.
        if (EnvironmentVariable.WaitForArchiveCompletion && await HasPendingArchives(scan.Id, cancellationToken))
        {
            Log.Information("Scan {ScanId} is still running: has pending archives", scan.Id);
            return;
        }
        // External processing is checked last because the check has side effects. Its notification
        // is sent only after every earlier check has passed.
        if (EnvironmentVariable.WaitForExternalScanProcessing && await HasPendingExternalProcessing(scan.Id, cancellationToken))
        {
            Log.Information("Scan {ScanId} is still running: pending external processing", scan.Id);
            return;
        }
        
        Log.Information("ScanCompleted. Id: {ScanId}", scan.Id);
        // If the schedule update throws, the exception reaches ProcessScansBatch's handler, and no
        // completed event is published for that scan in this run.
        await UpdateScanSchedule(scan, cancellationToken);
        await eventBusService.PublishScanCompletedEvent(new ScanCompletedEvent
        {
            ScanId = scan.Id,
            ScanningState = ScanningState.Done,
            TenantId = eventBusTenantProvider.TenantId
        }, cancellationToken);

    }


    private async Task<bool> HasPendingFiles(string scanId, CancellationToken cancellationToken)
    {
        return await fileRepository.AnyPendingFiles(scanId, cancellationToken);
    }

    /// <summary>
    /// A scan has pending archives while the key "ArchivePending-" plus the scan id exists.
    /// </summary>
    private Task<bool> HasPendingArchives(string scanId, CancellationToken cancellationToken)
    {
        return cacheHashService
            .CacheItemKeyExists("ArchivePending-" + scanId, cancellationToken);
    }

    /// <summary>
    /// Works as a two-phase handshake. The first call writes both keys, publishes the ready event
    /// and reports pending. Later calls report pending only while the pending key exists, so
    /// completion follows once that key is gone, whether it was removed or expired.
    /// </summary>
    private async Task<bool> HasPendingExternalProcessing(string scanId, CancellationToken cancellationToken)
    {
        var notifiedKey = ExternalProcessingNotifiedPrefix + scanId;
        var pendingKey = ExternalProcessingPendingPrefix + scanId;

        // First time seeing this scan as finished: notify external consumers.
        if (!await cacheHashService.CacheItemKeyExists(notifiedKey, cancellationToken))
        {
            // The sliding expiry limits how long a scan can stay held by these keys. The number of
            // hours comes from configuration.
            var cacheOptions = new CacheOptions
            {
                ExpirationType = ExpirationType.Sliding,
                ExpirationTimeSpan = TimeSpan.FromHours(EnvironmentVariable.ExternalProcessingPendingExpirationHours)
            };
            await cacheHashService.Set(notifiedKey, true, cacheOptions, cancellationToken);
            await cacheHashService.Set(pendingKey, true, cacheOptions, cancellationToken);

            await eventBusService.PublishScanReadyForExternalProcessingEvent(
                new ScanReadyForExternalProcessingEvent
                {
                    ScanId = scanId,
                    TenantId = eventBusTenantProvider.TenantId
                }, cancellationToken);

            // Returning true keeps the scan open at least until the next run, even right after the
            // notification.
            return true;
        }

        // Already notified: still pending while the pending key exists.
        return await cacheHashService.CacheItemKeyExists(pendingKey, cancellationToken);
    }


    private async Task UpdateScanSchedule(ScanDto scan, CancellationToken cancellationToken)
    {
        // Only collective scans update a schedule. Other scan types pass through with no effect.
        if(scan.ScanType == ScanType.Collective)
        {
            if(scan.ScanScheduleId == null)
            {
                Log.Warning("Scan {ScanId} has no schedule", scan.Id);
                return;
            }
            // The RPC response is not inspected, so the completed event follows whatever the
            // update result is.
            await eventBusService.PublishRpc<UpdateScheduledScanEvent, UpdateScheduledScanRpcResponse>(new UpdateScheduledScanEvent
            {
                ScheduledScanId = scan.ScanScheduleId,
                UpdateParameters = new UpdateScheduledScanParameters()
                {
                    LastScanTime = scan.StartTime
                },
                TenantId = eventBusTenantProvider.TenantId
            }, cancellationToken);
        }
    }
}
