/*
 * Marks files that stopped progressing as failed; the job declares a one-hour run interval. For
 * each of the tenant's scans, Execute pages through files in NotStarted or DISCOVERED state,
 * sorted by discovery start, and passes each page to CheckObjectsProgress. GetStuckException
 * decides from processing timestamps and remediation status cache entries whether a file is stuck.
 * If it is, and the repository allows a reset, UpdateObjectStuckException records the exception,
 * removes the file's remediation cache keys and drops cached file data for its scan. The
 * _markedFileCount field links marking to paging: it shifts the next page's offset, so pages must
 * be handled one after another.
 */
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;
using MediatR;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class ResetStuckProcessesJob : MultiTenantJob, IResetStuckProcessesJob
{
    private readonly IFileRepository _fileRepository;
    private readonly IEventBusService _eventBusService;
    private readonly ICachedProvider<FileDto> _fileCachedProvider;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    /// <summary>
    /// Files fetched per page, and the base step of the page offset.
    /// </summary>
    private const int PageSize = 1000;
    /// <summary>
    /// Count of files marked stuck in the current scan. Execute resets it per scan,
    /// UpdateObjectStuckException increments it, and the offset calculation reads it, so these
    /// calls must stay sequential on this instance.
    /// </summary>
    private int _markedFileCount;
    /// <summary>
    /// Pause before each page is checked, set to one second in the constructor.
    /// </summary>
    private readonly TimeSpan _delayBetweenBatchRequests;
    private readonly ICacheHashService _cacheService;

    /// <summary>
    /// Prefix shared by every remediation status cache key read or removed here, for example
    /// Remediation-Status-{fileId}-handler-queue.
    /// </summary>
    private const string RemediationStatusCacheKeyPrefix = "Remediation-Status";
    private const string RemediationLastModifiedKeySuffix = "last-modified";

    public ResetStuckProcessesJob(
        IFileRepository fileRepository,
        IEventBusService eventBusService,
        ICachedProvider<FileDto> fileCachedProvider,
        IMediator mediator,
        ITenantProvider tenantProvider,
        IEventBusTenantProvider eventBusTenantProvider,
        ICacheServiceFactory cacheServiceFactory) : base(mediator, tenantProvider)
    {
        this._fileRepository = fileRepository;
        this._eventBusService = eventBusService;
        this._fileCachedProvider = fileCachedProvider;
        this._eventBusTenantProvider = eventBusTenantProvider;
        this._delayBetweenBatchRequests = TimeSpan.FromSeconds(1);
        this._cacheService = cacheServiceFactory.CreateHashService();
    }

    protected override TimeSpan RunInterval => TimeSpan.FromHours(1);

    protected override string JobName => nameof(ResetStuckProcessesJob);

    protected override bool UseSemaphore => true;

    protected async override Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using (TimeMeasure.Start(GetJobTemplateLog()))
        {
            await Execute(cancellationToken);
        }
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        // Requests all of the tenant's scans with an empty filter; failure or a null list ends the
        // run with an error log.
        var scans = await _eventBusService.PublishGetAllPaginatedScansRpcEvent(new GetScanEvent()
        {
            Filter = new GetScanEventFilter(),
            QueryToCall = GetScanQueryToCall.GetByEventFilter,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);

        if (scans.Result != RpcResponse.ResultType.Success || scans.Scans == null)
        {
            Log.Error("Failed to retrieve scans for job {JobName}", nameof(ResetStuckProcessesJob));
            return;
        }
        foreach (var scan in scans.Scans)
        {
            // Pages use offset = pageIndex * 1000 minus the files already marked (which leave the
            // filter), sorted by discovery time so the page order stays the same between queries.
            int pageIndex = 0;
            // Example: page 0 reads offset 0 and marks 10 files; page 1 then reads offset 1000 -
            // 10 = 990, because those 10 files dropped out of the NotStarted/DISCOVERED set.
            _markedFileCount = 0;
            while (true)
            {
                // Only files not yet processed are checked here: re-queued (NotStarted) and newly discovered ones.
                var files = await _fileRepository.GetAllPagedFilteredAndSorted(
                    new FileEnumerationFilter(
                        pageIndex * PageSize - _markedFileCount,
                        PageSize,
                        new CustomFileFilter
                        {
                            ProcessingStateFilter = [jalridex.mdss.core.infrastructure.ProcessingState.NotStarted, jalridex.mdss.core.infrastructure.ProcessingState.DISCOVERED],
                            ScanIdFilter = [scan.Id]
                        },
                        new CustomFileSort(
                            [FileSortOption.DiscoveryStarted],
                            [SortingOrder.Ascending])), false, cancellationToken);

                var pagedFiles = files.Select(o => o.ToFile()).ToList();
                // An empty page ends this scan, and the loop moves on to the next scan.
                if (pagedFiles.Count == 0) break;
                try
                {
                    // Cancellation during the delay or the check is excluded from the catch below
                    // and ends the whole run.
                    await Task.Delay(_delayBetweenBatchRequests, cancellationToken);

                    await CheckObjectsProgress(pagedFiles, cancellationToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Log.Error(ex, "Failed to finish job");
                }
                // The page index advances even after an error, so a failing page is not retried in
                // this run.
                pageIndex++;
            }
        }
    }

    private async Task CheckObjectsProgress(IEnumerable<FileDto> files, CancellationToken cancellationToken)
    {
        int objectsUpdatedCount = 0;
        foreach (var file in files)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Files with no stuck condition are skipped; an error on one file is logged with
                // its id and path, and the rest of the page continues.
                var stuckException = await GetStuckException(file);
                if (stuckException == null)
                {
                    continue;
                }

                await UpdateObjectStuckException(file, stuckException, cancellationToken);
                objectsUpdatedCount++;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "Failed to check progress; FileId: {FileId}; Path: {FilePath}",
                    file.Id, file.Path);
            }
        }

        // The count is logged only when this page marked at least one file.
        if (objectsUpdatedCount > 0)
        {
            Log.Information("Updated objects stuck in progress. Updated count: {StuckObjectsUpdatedCount}",
                objectsUpdatedCount);
        }
    }

    private async Task UpdateObjectStuckException(
        FileDto file, ObjectProcessingStuckException exception, CancellationToken cancellationToken)
    {
        // Marking, the marked-count increment and the cache cleanup happen only when the
        // repository allows the reset, so the offset shifts only by files that were actually
        // marked.
        bool shouldReset = await _fileRepository.EnsureObjectCanBeReset(file, cancellationToken);

        if (shouldReset)
        {
            await _fileRepository.MarkObjectAsStuckException(file, exception, cancellationToken);
            _markedFileCount++;

            await CleanupFileCache(file.Id, cancellationToken);

            await _fileCachedProvider.DeleteCachePartial(file.ScanId!, cancellationToken);
        }
    }

    /// <summary>
    /// Cleanup file cache keys for all remediations
    /// </summary>
    private async Task CleanupFileCache(string fileId, CancellationToken cancellationToken = default)
    {
        // Removes three keys per RemediationType value plus the handler-queue and last-modified
        // keys; with, say, four enum values that is 14 removals, such as
        // Remediation-Status-{fileId}-{type}-completed.
        var remediationTypes = Enum.GetValues<RemediationType>();

        foreach (var remediationType in remediationTypes)
        {
            await _cacheService.RemoveCacheItem($"{RemediationStatusCacheKeyPrefix}-{fileId}-{remediationType}", cancellationToken);
            await _cacheService.RemoveCacheItem($"{RemediationStatusCacheKeyPrefix}-{fileId}-{remediationType}-post-process-completed", cancellationToken);
            await _cacheService.RemoveCacheItem($"{RemediationStatusCacheKeyPrefix}-{fileId}-{remediationType}-completed", cancellationToken);
        }

        await _cacheService.RemoveCacheItem($"{RemediationStatusCacheKeyPrefix}-{fileId}-handler-queue", cancellationToken);
        await _cacheService.RemoveCacheItem($"{RemediationStatusCacheKeyPrefix}-{fileId}-{RemediationLastModifiedKeySuffix}", cancellationToken);
    }

    private async Task<ObjectProcessingStuckException?> GetStuckException(FileDto file)
    {
        // Stages are checked in order, treating DateTimeHelper.MinValueUtc as not set: discovered
        // with no streaming start, then streaming started but not completed, then streaming
        // completed but scan not completed. Each stage compares the time since it began with
        // MarkStuckFilesAsFailedTime using a strict greater-than. Example: with a 4h timeout,
        // streaming that started 5h ago and has not completed gives stuck at streaming.
        var currentDateTime = DateTime.UtcNow;
        var unhandledTimeoutException = EnvironmentVariable.MarkStuckFilesAsFailedTime;

        // Elapsed time is measured from DiscoveryStarted because no streaming timestamp exists
        // yet.
        if (file.FileProcessingDetails.StreamingStartedTime == DateTimeHelper.MinValueUtc &&
            currentDateTime - file.DiscoveryStarted > unhandledTimeoutException)
        {
            return new ObjectProcessingStuckException(
                "File processing is stuck after discovery",
                new TimeoutException(
                    $"{unhandledTimeoutException.TotalHours} or more hours passed since MetaDefender Storage Security started processing the file."));
        }

        if (file.FileProcessingDetails.StreamingStartedTime != DateTimeHelper.MinValueUtc &&
            file.FileProcessingDetails.StreamingCompletedTime == DateTimeHelper.MinValueUtc &&
            currentDateTime - file.FileProcessingDetails.StreamingStartedTime > unhandledTimeoutException)
        {
            return new ObjectProcessingStuckException(
                "File processing is stuck at streaming",
                new TimeoutException(
                    $"{unhandledTimeoutException.TotalHours} or more hours passed since MetaDefender Storage Security started processing the file."));
        }

        if (file.FileProcessingDetails.StreamingCompletedTime != DateTimeHelper.MinValueUtc &&
            file.FileProcessingDetails.ScanCompletedTime == DateTimeHelper.MinValueUtc &&
            currentDateTime - file.FileProcessingDetails.StreamingCompletedTime > unhandledTimeoutException)
        {
            return new ObjectProcessingStuckException(
                "File processing is stuck at scanning",
                new TimeoutException(
                    $"{unhandledTimeoutException.TotalHours} or more hours passed since MetaDefender Storage Security started processing the file."));
        }

        // If scan completed, check processing state of the remediations
        return await GetRemediationStuckException(currentDateTime, file);
    }

    /// <summary>
    /// A cached handler queue means remediations started, and a last-modified time older than
    /// RemediationStuckTimeout marks the file stuck. Otherwise, whether or not a queue exists, a
    /// scan that completed more than MarkStuckFilesAsFailedTime ago still marks it stuck at
    /// remediations. Example: a 2h remediation timeout and a last-modified time 3h ago give the
    /// remediation timeout result.
    /// </summary>
    private async Task<ObjectProcessingStuckException?> GetRemediationStuckException(DateTime dateTime, FileDto file)
    {
        // If remediations were processed, just check if time limit was reached
        var remediationHandlerQueue = await _cacheService.Get<List<string>>($"{RemediationStatusCacheKeyPrefix}-{file.Id}-handler-queue");
        if (remediationHandlerQueue is not null)
        {
            var remediationStartTime = await _cacheService.Get<DateTime?>($"{RemediationStatusCacheKeyPrefix}-{file.Id}-{RemediationLastModifiedKeySuffix}");
            // A missing last-modified entry skips the remediation timeout check and falls through
            // to the scan-completed check.
            if (remediationStartTime.HasValue && (dateTime - remediationStartTime.Value) > EnvironmentVariable.RemediationStuckTimeout)
            {
                const string errorMessage = "Remediation reached the configured timeout";
                return new ObjectProcessingStuckException(errorMessage, new TimeoutException($"{EnvironmentVariable.RemediationStuckTimeout.TotalHours} or more hours passed since MetaDefender Storage Security started remediations for the file."));
            }
        }

        // Otherwise, simply check if time limit was reached since scan completed
        if (file.FileProcessingDetails.ScanCompletedTime != DateTimeHelper.MinValueUtc &&
            dateTime - file.FileProcessingDetails.ScanCompletedTime > EnvironmentVariable.MarkStuckFilesAsFailedTime)
        {
            const string errorMessage = "File processing is stuck at remediations";
            return new ObjectProcessingStuckException(errorMessage, new TimeoutException($"{EnvironmentVariable.MarkStuckFilesAsFailedTime.TotalHours} or more hours passed since MetaDefender Storage Security started processing the file."));
        }

        // Null means no stage exceeded its limit, and the caller leaves the file unchanged.
        return null;
    }
}
