/*
 * Re-queues failed files of real-time scans for discovery, unless the ReprocessFailedConfigJob
 * setting is zero. Execute fetches the tenant's real-time scans over the event bus, keeps the
 * enabled ones, looks up each scan's storage by RPC, and passes scan and storage to
 * PublishReprocessForFailedFiles. That method streams failed files from the repository in pages of
 * 1000. For each file, ResetObjectProcessing may reset its state and clear the scan's file cache,
 * and then a start-discovery event is published. Errors are logged per scan and per file, so one
 * failure does not stop the others.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;
using Serilog;
using System.Text.Json;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class ReprocessFailedObjectsJob : MultiTenantJob, IReprocessFailedObjectsJob
{
    private readonly IEventBusService eventBusService;
    private readonly IEventBusTenantProvider eventBusTenantProvider;
    private readonly IFileRepository _fileRepository;
    private readonly ICachedProvider<FileDto> _fileCachedProvider;
    private readonly IStartDiscoveryEventPublisher _startDiscoveryEventPublisher;
    /// <summary>
    /// Number of failed files requested per page from GetFailedFilesPaginatedForReprocess.
    /// </summary>
    private const int PageSize = 1000;

    public ReprocessFailedObjectsJob(
        IEventBusService eventBusService,
         IFileRepository fileRepository,
      ICachedProvider<FileDto> fileCachedProvider,
      IStartDiscoveryEventPublisher startDiscoveryEventPublisher,
        IMediator mediator,
        ITenantProvider tenantProvider,
        IEventBusTenantProvider eventBusTenantProvider
        ) : base(mediator, tenantProvider)
    {
        this.eventBusService = eventBusService;
        this.eventBusTenantProvider = eventBusTenantProvider;
        // Only these three dependencies are null-checked; the event bus service and event bus
        // tenant provider are stored as given.
        _fileRepository = fileRepository ?? throw new ArgumentNullException(nameof(fileRepository));
        _fileCachedProvider = fileCachedProvider ?? throw new ArgumentNullException(nameof(fileCachedProvider));
        _startDiscoveryEventPublisher = startDiscoveryEventPublisher ?? throw new ArgumentNullException(nameof(startDiscoveryEventPublisher));
    }

    protected override TimeSpan RunInterval => TimeSpan.FromMinutes(15);

    protected override string JobName => nameof(ReprocessFailedObjectsJob);

    protected override bool UseSemaphore => true;

    protected async override Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The TimeMeasure scope covers the whole Execute call, including every scan and file.
        using (TimeMeasure.Start(GetJobTemplateLog()))
        {
            await Execute(cancellationToken);
        }
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        // A setting value of zero turns the job off; any other value lets it run.
        if (EnvironmentVariable.ReprocessFailedConfigJob == 0)
        {
            Log.Debug("Reprocess failed objects job is disabled.");
            return;
        }

        // Asks the event bus over RPC for the tenant's scans of the RealTime type; a non-success
        // result or a null list ends the run with only an error log.
        var scans = await eventBusService.PublishGetAllPaginatedScansRpcEvent(new GetScanEvent()
        {
            Filter = new GetScanEventFilter
            {
                ScanType = [ScanType.RealTime],
            },
            QueryToCall = GetScanQueryToCall.GetByEventFilter,
            TenantId = eventBusTenantProvider.TenantId
        }, cancellationToken);

        if (scans.Result != RpcResponse.ResultType.Success || scans.Scans == null)
        {
            Log.Error("Failed to retrieve scans for job {JobName}", nameof(ReprocessFailedObjectsJob));
            return;
        }

        // The RPC filter narrows only by scan type, so scans whose real-time configuration is
        // turned off are dropped here.
        var realtimeScansEnabled = scans.Scans.Where(o => o.ScanConfigDto.RealTimeScanConfig.IsEnabled).ToList();
        foreach (var rtpEnabledScan in realtimeScansEnabled)
        {
            var scanTemplateLog = rtpEnabledScan.GetLogInfo();
            try
            {
                // Each enabled scan's storage is looked up by its StorageId through a storage
                // query RPC, and the response content is deserialized into NewStorage before the
                // result code is checked.
                var storageDbQueryRpcResponse = await eventBusService.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(new StorageDbQueryEvent()
                {
                    DbQueryType = StorageDbQueryType.GetById,
                    Content = JsonParser<GetStorageByIdRequest>.SerializeToElement(new GetStorageByIdRequest(rtpEnabledScan.StorageId)),
                    TenantId = eventBusTenantProvider.TenantId
                }, cancellationToken);

                var storage = JsonParser<NewStorage>.Deserialize(storageDbQueryRpcResponse.Content);

                // A failed lookup or a missing storage skips the scan without logging.
                if (storageDbQueryRpcResponse.Result != RpcResponse.ResultType.Success || storage is null)
                {
                    continue;
                }

                await PublishReprocessForFailedFiles(rtpEnabledScan, storage, cancellationToken);
            }
            catch (Exception ex)
            {
                // Any exception for one scan is logged with the scan's template data, and the loop
                // goes on to the next scan.
                string template = $"Failed to re-trigger failed file processing for scan {scanTemplateLog.Template}";
                Log.Error(ex, template, scanTemplateLog.DataObjects);
                continue;
            }
        }
    }

    /// <summary>
    /// The callback below ignores its own token argument and checks the outer cancellationToken
    /// instead.
    /// </summary>
    private async Task PublishReprocessForFailedFiles(ScanDto scan, NewStorage storage, CancellationToken cancellationToken)
    {
        await foreach (var paginatedFiles in _fileRepository.GetFailedFilesPaginatedForReprocess(
            scan.Id,
            PageSize,
            cancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            await paginatedFiles.ForEachAsync(async (o, _) =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                var file = o.ToFile();
                var objectTemplateLog = file.GetLogInfo();
                var scanTemplateLog = scan.GetLogInfo();
                var storageTemplateLog = storage.GetLogInfo();
                try
                {
                    // Files already Processed are skipped unless their failure time is at least
                    // the reprocess threshold old; files in any other state go straight on.
                    if (file.ProcessingState == jalridex.mdss.core.infrastructure.ProcessingState.Processed
                        && !HasExceededReprocessTimeThreshold(file))
                    {
                        return;
                    }

                    // The reset happens only if the repository allows it, but the discovery event
                    // below is published either way.
                    await ResetObjectProcessing(file, cancellationToken);

                    var objectMetadata = JsonParser<FileDto>.Serialize(file);
                    if (objectMetadata == null)
                    {
                        // A null serialization ends this file's handling without publishing.
                        return;
                    }

                    ObjectDiscoveryInformation objectDiscoveryInformation = new()
                    {
                        ObjectDiscoveryType = ObjectDiscoveryType.StorageObject,
                        ObjectMetadata = objectMetadata,
                        StorageProtocolType = EnumParser.Convert<jalridex.mdss.discovery.StorageProtocolType, jalridex.mdss.core.infrastructure.StorageProtocolType>(storage.StorageType.ProtocolType)
                    };

                    await _startDiscoveryEventPublisher.PublishStartDiscoveryEvent(
                        scan.Id, objectDiscoveryInformation, scan.Priority, cancellationToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // An error for one file is logged with its file, storage and scan template
                    // data, and the next file continues; cancellation is excluded from this catch,
                    // so it propagates out of the callback.
                    string template = $"Unable to send retry request for file {objectTemplateLog.Template} in storage {storageTemplateLog.Template} and scan {scanTemplateLog.Template}";
                    Log.Error(ex, template, [.. objectTemplateLog.DataObjects, .. storageTemplateLog.DataObjects, .. scanTemplateLog.DataObjects]);
                }
            }, cancellationToken);
        }
    }

    /// <summary>
    /// Determines whether the specified file has exceeded the configured reprocess time threshold.
    /// </summary>
    /// <returns><see langword="true"/> if the file's processing failure time exceeds the threshold;
    /// otherwise, <see langword="false"/>.</returns>
    private static bool HasExceededReprocessTimeThreshold(FileDto file)
    {
        // Subtracting a nullable failure time gives a null TimeSpan when no failure time was
        // recorded, and such a file never counts as expired. Example: a file that failed 3 hours
        // ago, with a 2-hour threshold, gives 3h >= 2h, so true; exactly 2 hours also returns
        // true.
        var timeToConsiderElapsed = DateTime.UtcNow - file.FileProcessingDetails.ProcessingFailedTime;
        var todi = EnvironmentVariable.ReprocessingFailedTime;

        if (timeToConsiderElapsed is null)
            return false;

        return timeToConsiderElapsed >= todi;
    }

    private async Task ResetObjectProcessing(FileBaseDto file, CancellationToken cancellationToken)
    {
        // The reset and the cache removal happen only when EnsureObjectCanBeReset returns true;
        // cached file data for the file's scan is dropped right after the reset.
        bool shouldReset = await _fileRepository.EnsureObjectCanBeReset(file, cancellationToken);

        if (shouldReset)
        {
            await _fileRepository.ResetObjectProcessing(file.Id, cancellationToken);

            await _fileCachedProvider.DeleteCachePartial(file.ScanId, cancellationToken);
        }
    }
}
