/*
 * Runs discovery for one storage and scan: it keeps the scan's discovery and scanning states in
 * the scan store, writes process log entries, and leaves the storage-specific walk over files to
 * subclasses through four abstract hooks. DiscoverFiles and DiscoverSingleFile mark the scan
 * Running, call their hook, and then mark discovery Completed. On an error they mark the scan
 * failed and hand it to the scan cache manager. DiscoverEventBasedFile only forwards to its hook,
 * and EnableEventBasedDiscovery only sets the Running states. Subclasses can call
 * ProcessFailedAndCancelledFilesDuringRtpScan, which pages through a scan's failed and canceled
 * files, resets each one in the file store and republishes a discovery event for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service;

internal abstract class StorageDiscovery : IStorageDiscovery
{
    /// <summary>
    /// Count passed to FileProvider.GetAllPaginatedForRetry for both retry passes. Each page it
    /// yields is handled as one batch.
    /// </summary>
    private const int FilePageCount = 1000;

    private readonly IScanProvider _scanProvider;
    protected readonly IProcessLogService ProcessLogService;
    protected readonly IFileIdentityServiceFactory FileIdentityServiceFactory;
    private readonly IScanCacheManager _scanCacheManager;

    /// <summary>
    /// Pause awaited before every retry page, the first one included. If the provider yields five
    /// pages, the pass gains five 100 ms waits, 0.5 s in total.
    /// </summary>
    private readonly TimeSpan _delayBetweenBatchRequests = TimeSpan.FromMilliseconds(100);

    protected IFileProvider FileProvider { get; }
    protected IEventBusService EventBus { get; }

    protected StorageDiscovery(IEventBusService eventBus,
        IFileProvider fileProvider,
        IScanProvider scanProvider,
        IProcessLogService processLogService,
        IFileIdentityServiceFactory fileIdentityServiceFactory,
        IScanCacheManager scanCacheManager)
    {
        FileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        ProcessLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
        FileIdentityServiceFactory = fileIdentityServiceFactory ??
                                     throw new ArgumentNullException(nameof(fileIdentityServiceFactory));
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _scanCacheManager = scanCacheManager ?? throw new ArgumentNullException(nameof(scanCacheManager));
    }

    /// <summary>
    /// Hook run by DiscoverEventBasedFile for one object reported through a webhook. The base class
    /// makes no state updates around it.
    /// </summary>
    protected abstract Task StartWebHookObjectDiscovery(Storage storage, Scan scan, WebHookMetadata metadata,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Hook run by DiscoverFiles after the core pool id check. Any exception it throws, other than
    /// cancellation, becomes a failed scan in DiscoverFiles.
    /// </summary>
    protected abstract Task StartStorageDiscovery(Storage storage, Scan scan,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Hook run by DiscoverSingleFile after the same core pool id check.
    /// </summary>
    protected abstract Task StartFileDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default);

    /// <summary>
    /// Hook that sends the discovery event for a file. The retry path calls it after the file has
    /// been reset in the store.
    /// </summary>
    protected abstract Task PublishFileDiscoveredEvent(FileBase fileBase, string corePoolId,
        CancellationToken cancellationToken = default);

    public async Task DiscoverEventBasedFile(Storage storage, Scan scan, WebHookMetadata metadata,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await StartWebHookObjectDiscovery(storage, scan, metadata, cancellationToken).ConfigureAwait(false);
    }

    public async Task EnableEventBasedDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default)
    {

        cancellationToken.ThrowIfCancellationRequested();

        // Only the state update is guarded. An exception from it, cancellation included, is logged
        // and turned into a failed scan with a Failed process entry instead of being rethrown.
        // SetScanProcessToFailed still throws if the token is already canceled.
        try
        {
            // Sets discovery and scanning to Running in one update call. No hook is invoked here,
            // so nothing in this method moves the scan past Running.
            await _scanProvider.Update(scan.Id, Builders<Scan>.Update.Combine(
                    ScanUpdateDefinitions.DiscoveryState(DiscoveryState.Running),
                    ScanUpdateDefinitions.ScanningState(ScanningState.Running)), cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            ServiceLogger.LogException(LoggerName.Console, "An error has occurred while discovering storage " + storage.Name, ex, LogLevel.Error);
            await SetScanProcessToFailed(scan, cancellationToken).ConfigureAwait(false);
            await ProcessLogService.LogProcessStatus(storage, scan, ProcessActionType.Failed, ex, cancellationToken).ConfigureAwait(false);
        }  
    }

    public async Task DiscoverFiles(Storage storage, Scan scan, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // This update and the Started entry below sit outside the try. A failure in either reaches
        // the caller without the scan being marked failed or a Failed entry being written.
        await _scanProvider.Update(scan.Id, Builders<Scan>.Update.Combine(
                ScanUpdateDefinitions.DiscoveryState(DiscoveryState.Running),
                ScanUpdateDefinitions.ScanningState(ScanningState.Running)), cancellationToken)
            .ConfigureAwait(false);

        // The models hold no dry-run scan type, so every run gets its Started process log entry.
        await ProcessLogService.LogProcessStatus(storage, scan, ProcessActionType.Started, null, cancellationToken)
            .ConfigureAwait(false);

        try
        {
            // A core pool id is required (whitespace counts as missing); without one the scan ends
            // failed like any other discovery error.
            var corePoolId = storage.ScanConfig.CorePoolId;

            if (string.IsNullOrWhiteSpace(corePoolId)) throw new ArgumentNullException(nameof(storage.ScanConfig.CorePoolId));

            await StartStorageDiscovery(storage, scan, cancellationToken).ConfigureAwait(false);

            // Only discovery is marked Completed on success. The scanning state is not touched
            // here and stays Running.
            await _scanProvider.Update(scan.Id, ScanUpdateDefinitions.DiscoveryState(DiscoveryState.Completed), cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so that a canceled run is not recorded as a failed scan.
            // This catch must stay ahead of catch (Exception), which would otherwise swallow it.
            throw;
        }
        catch (StorageDiscoveryException ex)
        {
            // Same recovery as the general handler below; only the log message text differs.
            ServiceLogger.LogException(LoggerName.Console, "Discovering storage " + storage.Name + " has failed:", ex, LogLevel.Error);
            await SetScanProcessToFailed(scan, cancellationToken).ConfigureAwait(false);
            await ProcessLogService
                .LogProcessStatus(storage, scan, ProcessActionType.Failed, ex, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            ServiceLogger.LogException(LoggerName.Console, "An error has occurred while discovering storage " + storage.Name, ex, LogLevel.Error);
            await SetScanProcessToFailed(scan, cancellationToken).ConfigureAwait(false);
            await ProcessLogService.LogProcessStatus(storage, scan, ProcessActionType.Failed, ex, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    private async Task SetScanProcessToFailed(Scan scan, CancellationToken cancellationToken)
    {
        // Throws at once on a canceled token, so neither the store nor the cache is updated. The
        // catch blocks that call it then end with OperationCanceledException and write no Failed
        // process entry.
        cancellationToken.ThrowIfCancellationRequested();
        // A failing real-time scan gets only the two Failed states. Any other scan type also gets
        // StopTime set to the current UTC time, so a failed full scan ends with
        // DiscoveryState.Failed, ScanningState.Failed and a stop time.
        if (scan.ScanType.IsRealTimeProcessing())
        {
            await _scanProvider.Update(scan.Id, Builders<Scan>.Update.Combine(
                    ScanUpdateDefinitions.DiscoveryState(DiscoveryState.Failed),
                    ScanUpdateDefinitions.ScanningState(ScanningState.Failed)), cancellationToken)
                .ConfigureAwait(false);
        }
        else
        {
            await _scanProvider.Update(scan.Id, Builders<Scan>.Update.Combine(
                        ScanUpdateDefinitions.DiscoveryState(DiscoveryState.Failed),
                        ScanUpdateDefinitions.ScanningState(ScanningState.Failed),
                        ScanUpdateDefinitions.StopTime(DateTime.UtcNow)), cancellationToken)
                .ConfigureAwait(false);
        }

        // Runs after the store update and passes the cache manager the scan object the caller
        // supplied.
        await _scanCacheManager.Set(scan, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Used only by DiscoverSingleFile, which sends its discovery and scanning changes as two
    /// separate update calls instead of one combined update.
    /// </summary>
    private async Task UpdateScanDiscoveryState(Scan scan, DiscoveryState discoveryState,
        CancellationToken cancellationToken)
    {
        await _scanProvider
            .Update(scan.Id, ScanUpdateDefinitions.DiscoveryState(discoveryState), cancellationToken)
            .ConfigureAwait(false);
    }

    private async Task UpdateScanningState(Scan scan, ScanningState scanningState, CancellationToken cancellationToken)
    {
        await _scanProvider
            .Update(scan.Id, ScanUpdateDefinitions.ScanningState(scanningState), cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Returns a new MongoDB ObjectId as a 24-character hex string. The method is virtual so
    /// subclasses can supply their own ids, and nothing in this class calls it.
    /// </summary>
    protected virtual string GetFileId()
    {
        return ObjectId.GenerateNewId().ToString();
    }

    /// <summary>
    /// Virtual wrapper over FileProvider.AddFile for subclasses; nothing in this class calls it
    /// either.
    /// </summary>
    protected virtual async Task AddFileToDatabase(File file, CancellationToken cancellationToken)
    {
        await FileProvider.AddFile(file, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike DiscoverFiles, it writes no process log entries. Its failure path sets the two Failed
    /// states and passes the scan to the cache manager without setting a stop time.
    /// </summary>
    public async Task DiscoverSingleFile(Storage storage, Scan scan, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Both Running updates run before the try, so a failure in either reaches the caller
        // unhandled.
        await UpdateScanDiscoveryState(scan, DiscoveryState.Running, cancellationToken).ConfigureAwait(false);
        await UpdateScanningState(scan, ScanningState.Running, cancellationToken)
            .ConfigureAwait(false);

        try
        {
            // Same core pool id requirement as DiscoverFiles: a missing or whitespace id ends in
            // the failure branch below.
            if (string.IsNullOrWhiteSpace(storage.ScanConfig.CorePoolId)) throw new ArgumentNullException(nameof(storage.ScanConfig.CorePoolId));

            await StartFileDiscovery(storage, scan, cancellationToken).ConfigureAwait(false);

            await UpdateScanDiscoveryState(scan, DiscoveryState.Completed, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            ServiceLogger.LogException(LoggerName.Console, "An error has occurred while discovering storage " + storage.Name, ex, LogLevel.Error);
            await UpdateScanDiscoveryState(scan, DiscoveryState.Failed, cancellationToken).ConfigureAwait(false);
            await UpdateScanningState(scan, ScanningState.Failed, cancellationToken)
                .ConfigureAwait(false);
            await _scanCacheManager.Set(scan, cancellationToken).ConfigureAwait(false);
        }
    }
    
    /// <summary>
    /// Failed files are retried first and canceled files second. Each pass pages through all of the
    /// scan's files in that processing state.
    /// </summary>
    protected async Task ProcessFailedAndCancelledFilesDuringRtpScan(Scan scan,
        string corePoolId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        //Files that failed processing will be processed once every day 
        await ProcessFailedFiles(scan.Id, corePoolId, cancellationToken).ConfigureAwait(false);
        //Files that were previously cancelled will be requeued immediately to rescan 
        await ProcessCancelledFiles(scan.Id, corePoolId, cancellationToken).ConfigureAwait(false);
    }
    
    private async Task ProcessFailedFiles(string scanId, string corePoolId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Each page is filtered in memory. A failed file younger than a day is therefore read on
        // every pass and skipped until a later pass finds it old enough.
        await foreach (var batch in FileProvider.GetAllPaginatedForRetry(scanId, ProcessingState.Failed, FilePageCount,
                               cancellationToken).ConfigureAwait(false))
        {
            await Task.Delay(_delayBetweenBatchRequests, cancellationToken).ConfigureAwait(false);
            
            // now is taken once per page, after the delay, so every file in a page is judged
            // against the same instant.
            var now = DateTime.UtcNow;
            await ProcessFilesBatch(batch.Where(file => IsAtLeastOneDaySinceProcessingFailed(file, now)),
                corePoolId, ProcessingState.Failed, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task ProcessFilesBatch(IEnumerable<File> batch, string corePoolId,
        ProcessingState processingState, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Files are reset and published one at a time, in page order. An exception on one file
        // stops the rest of the batch, the current pass and, from the failed pass, the canceled
        // pass as well.
        foreach (var file in batch)
        {
            ServiceLogger.Log(LoggerName.Console, $"{processingState} file {file.GetLogInfo()} discovered",
                LogLevel.Info);
            await ResetFileProcessingAndPublishEvent(file, corePoolId, cancellationToken).ConfigureAwait(false);
        }
    }

    private static bool IsAtLeastOneDaySinceProcessingFailed(File file, DateTime now)
    {
        // The one-day threshold is inclusive. A file that failed at 10:00 qualifies from exactly
        // 10:00 the next day, and at 09:59 its age of 23 h 59 min skips it.
        return now - file.FileProcessingDetails.ProcessingFailedTime >= TimeSpan.FromDays(1d);
    }

    private async Task ProcessCancelledFiles(string scanId, string corePoolId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await foreach (var batch in FileProvider.GetAllPaginatedForRetry(scanId, ProcessingState.Canceled, FilePageCount,
                               cancellationToken).ConfigureAwait(false))
        {
            await Task.Delay(_delayBetweenBatchRequests, cancellationToken).ConfigureAwait(false);
            // Canceled files get no age filter, so every one returned is reset and republished on
            // each pass.
            await ProcessFilesBatch(batch, corePoolId, ProcessingState.Canceled, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The file is reset to ProcessingState.InProgress before the event is published, so the consumer
    /// sees a fresh record. If the publish fails, the file stays reset but no event is sent.
    /// </summary>
    private async Task ResetFileProcessingAndPublishEvent(FileBase file, string corePoolId, CancellationToken cancellationToken = default)
    {
        await FileProvider
            .Update(file.Id, Builders<File>.Update.Combine(
                    FileUpdateDefinitions.ResetUploadAndScanProgress(),
                    FileUpdateDefinitions.ProcessingStateUpdateDefinition(ProcessingState.InProgress)),
                cancellationToken)
            .ConfigureAwait(false);

        await PublishFileDiscoveredEvent(file, corePoolId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Shared helper that lets subclasses log one discovered file at Info level on the console
    /// logger.
    /// </summary>
    protected static void LogFileDiscovered(FileBase fileBase)
    {
        ServiceLogger.Log(LoggerName.Console,
            "File " + fileBase.GetLogInfo() + " discovered",
            LogLevel.Info);
    }
}
