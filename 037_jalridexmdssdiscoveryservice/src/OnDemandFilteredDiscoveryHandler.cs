/*
 * Runs on-demand filtered discovery for one scan event by loading the scan's discovery data,
 * paging through the files that match the event's custom filter and sort, and publishing one
 * object discovery request per eligible file. Handle checks the mode, protocol and discovery data,
 * then hands a shared DI scope to the batch loop, which resolves its scoped services once and
 * passes them to ProcessFile for each file. Between pages the loop re-reads the scan and stops
 * early if the scan or its discovery was cancelled. After the loop finishes, a statistics refresh
 * is requested for the scan. A failure outside the per-file handling marks both discovery and
 * scanning as failed.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using File = jalridex.mdss.database.common.File;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.optel;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
public partial class OnDemandFilteredDiscoveryHandler : ObjectDiscoveryEventHandlerBase<OnDemandFilteredDiscoveryHandler>, IEventHandler<OnDemandFilteredDiscoveryEvent>
{
    /// <summary>
    /// Cached reader for the scan record, used once per page to see whether the scan or its
    /// discovery has been cancelled.
    /// </summary>
    private IReadCachedProvider<ScanDto> _scanReadProvider;
    private ILogger<OnDemandFilteredDiscoveryHandler> _logger;
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// The logger is handed to the base class and also kept here.
    /// </summary>
    public OnDemandFilteredDiscoveryHandler(IServiceScopeFactory serviceScopeFactory, IReadCachedProvider<ScanDto> scanReadProvider,
        IEventBusService eventBus, ILogger<OnDemandFilteredDiscoveryHandler> logger) : base(eventBus, logger)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _scanReadProvider = scanReadProvider;
        _logger = logger;
    }

    /// <summary>
    /// Handle an on demand filtered discovery event
    /// </summary>
    public async Task Handle(OnDemandFilteredDiscoveryEvent eventMessage, CancellationToken cancellationToken = default)
    {
        // Checked before a scope is created, so an already cancelled token throws before any
        // service is resolved.
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScope();

        var discoveryDataProvider = scope.ServiceProvider.GetRequiredService<IDiscoveryDataProvider>();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        // The span is opened before the early returns below, so rejected events are traced too.
        using var tracer = traceService.StartActiveSpan("DiscoveryEventHandler");
        tracer.AddAttribute("Discovery_Type", "OnDemand_Filtered_Discovery");

        // The tenant is set right after the scope is created, so every service call made through
        // this scope below runs with it in place.
        scope.ServiceProvider.GetRequiredService<ITenantProvider>().SetTenantId(eventMessage.TenantId);

        // Events of any other mode end here silently, with no log entry.
        if (eventMessage.DiscoveryInformation.DiscoveryMode != DiscoveryMode.OnDemandFiltered)
        {
            return;
        }
        
        if (!eventMessage.DiscoveryInformation.StorageProtocolType.IsEnabled())
        {
            LogProtocolTypeNotEnabled();
            return;
        }

        // A null result ends the handler with only a log entry; no scan or discovery state is
        // changed.
        var discoveryData = await discoveryDataProvider.GetDiscoveryData(eventMessage.ScanId, cancellationToken);
        if (discoveryData == null)
        {
            LogDiscoveryDataInitializationFailed();
            return;
        }

        // The filled-in partition is written back onto the event's discovery information, which is
        // later copied into every per-file discovery request.
        if (string.IsNullOrWhiteSpace(eventMessage.DiscoveryInformation.ScanPartition))
        {
            eventMessage.DiscoveryInformation.ScanPartition = discoveryData.Scan.ScanPartition;
        }
        
        try
        {
            // This call also returns normally when the scan was cancelled or a page came back
            // empty, and the statistics event is then still published.
            await ProcessFilteredFilesInBatches(eventMessage, discoveryData, scope, cancellationToken);
            
            var triggerStatisticsOrchestrationEvent = CreateTriggerStatisticsOrchestrationEvent(eventMessage, discoveryData);
            await EventBus.PublishTriggerStatisticsOrchestrationEvent(triggerStatisticsOrchestrationEvent, cancellationToken);
            
        }
        catch (OperationCanceledException exc)
        {
            // Cancellation is only logged; unlike other errors it leaves the discovery and
            // scanning states unchanged.
            LogOnDemandDiscoveryCancelled(exc);
        }
        catch (Exception ex)
        {
            // Errors from a single file are caught inside the batch loop, so this branch sees
            // errors from paging, scan reads, statistics publishing and cancellation inside the
            // batch loop that escapes a file's own try.
            await SetDiscoveryAndScanState(eventMessage.ScanId, eventMessage.TenantId, discoveryState: DiscoveryState.Failed, scanningState: ScanningState.Failed, cancellationToken);
            LogFilteredDiscoveryError(ex);
        }
    }

    /// <summary>
    /// Builds a refresh-only statistics request (no report) for the scan, with a new version 7 GUID
    /// as its identifier on every call.
    /// </summary>
    private static TriggerStatisticsOrchestrationEvent CreateTriggerStatisticsOrchestrationEvent(OnDemandFilteredDiscoveryEvent eventMessage, DiscoveryData discoveryData)
    {
        return new TriggerStatisticsOrchestrationEvent()
        {
            ScanId = eventMessage.ScanId,
            ScanType = discoveryData.Scan.ScanType,
            ShouldGenerateReport = false,
            ShouldRefreshStats = true,
            StatisticsIdentifier = Guid.CreateVersion7().ToString(),
            TenantId = eventMessage.TenantId,
        };
    }

    /// <summary>
    /// Process files in batches.
    /// </summary>
    private async Task ProcessFilteredFilesInBatches(OnDemandFilteredDiscoveryEvent eventMessage, DiscoveryData discoveryData, IServiceScope scope,
        CancellationToken cancellationToken)
    {
        // These scoped services are resolved once and reused for every file in every page.
        var fileRepository = scope.ServiceProvider.GetRequiredService<IFileRepository>();
        var objectEntryService = scope.ServiceProvider.GetRequiredService<IObjectEntryService>();
        var scopedProcessLogService = scope.ServiceProvider.GetRequiredService<IProcessLogService>();
        var scopedOnDemandScanLogService = scope.ServiceProvider.GetRequiredService<IOnDemandScanLogService>();
        var processedCount = 0;

        // The 0 and 1000 arguments set the paging; 1000 is the same amount added to processedCount
        // for each page.
        var fileEnumerationFilter = new FileEnumerationFilter(0, 1000, eventMessage.FileEnumerationFilter.CustomFileFilter, eventMessage.FileEnumerationFilter.CustomFileSort);

        await foreach (var filesPage in fileRepository.GetPaginatedFilesIteration(fileEnumerationFilter, false, cancellationToken))
        {
            // Cancellation is checked once per page, so files already in a page are still
            // published even if the scan is cancelled while that page is being processed.
            var scanDiscoveryState = await _scanReadProvider.GetById(discoveryData.Scan.Id, cancellationToken);
            if (scanDiscoveryState?.DiscoveryState == DiscoveryState.Cancelled || scanDiscoveryState?.ScanningState == ScanningState.Cancelled)
            {
                LogScanCancelled(discoveryData.Scan.Id);
                return;
            }

            // An empty page ends the loop without logging the completion count.
            if (!filesPage.Any())
            {
                return;
            }

            foreach (var fileDb in filesPage)
            {
                // This check sits outside the per-file try, so token cancellation reaches Handle
                // instead of marking the file as failed.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // A failing file is marked as failed and the loop moves on to the next file.
                    await ProcessFile(objectEntryService, scopedProcessLogService, scopedOnDemandScanLogService, fileDb, discoveryData, eventMessage, cancellationToken);
                }
                catch (Exception ex)
                {
                    LogProcessingFileFailed(fileDb.Id, eventMessage.ScanId, ex);
                    await objectEntryService.SetObjectEntryAsFailed(fileDb.ToFileDto(), ex, cancellationToken: cancellationToken);
                }
            }

            // The count grows by 1000 per page whatever the page's size; three pages log 3000.
            processedCount += 1000;
        }

        // Reached only when the enumeration runs out of pages.
        LogFilteredDiscoveryCompletion(processedCount);
    }

    /// <summary>
    /// Process a file from filtered discovery.
    /// </summary>
    private async Task ProcessFile(IObjectEntryService objectEntryService, IProcessLogService processLogService, IOnDemandScanLogService onDemandScanLogService, File fileDb, DiscoveryData discoveryData,
        OnDemandFilteredDiscoveryEvent eventMessage, CancellationToken cancellationToken)
    {
        // The DTO drives every later step; the database entity is only used for its id in the log.
        var file = fileDb.ToFileDto();
        LogProcessingFile(fileDb.Id, eventMessage.ScanId);

        // Files already moved or deleted by an earlier remediation are recorded as skipped in the
        // process log and get no discovery request.
        if (HasAnyMoveOrDeleteRemediationApplied(file))
        {
            await processLogService.LogFileSkipped(file, discoveryData.Scan, discoveryData.Storage, "File was moved or deleted by previous remediation action applied", cancellationToken);
            LogSkippingMovedOrDeletedFile(file.Id, eventMessage.ScanId);
            return;
        }

        // If the reset does not succeed, the file is neither marked failed nor published.
        if (! await objectEntryService.ResetObjectProcessing(file, discoveryData.ScanWorkflowSnapshotDto, cancellationToken))
        {
            LogResetProcessingFailed(file.Id, eventMessage.ScanId);
            return;
        }

        // The serialized DTO becomes the payload of the per-file discovery information.
        var serializedDiscoveredFileInfo = JsonParser<FileDto>.Serialize(file);
        if (serializedDiscoveredFileInfo == null)
        {
            LogSerializationFailed();
            await objectEntryService.SetObjectEntryAsFailed(file, new FileSerializationFailedException(), cancellationToken: cancellationToken);

            return;
        }

        var objectDiscoveryInformation = CreateObjectDiscoveryInformation(eventMessage.DiscoveryInformation, serializedDiscoveredFileInfo);

        // The user's on-demand action is logged before the discovery request is published.
        await onDemandScanLogService.LogActionOnDemandScan(file, eventMessage.UserInfo, cancellationToken: cancellationToken);
        
        // The request uses the scan's own priority and the "Object" type.
        await PublishRequestDiscoveryEvent(discoveryData, objectDiscoveryInformation, discoveryData.Scan.Priority, "Object", eventMessage.TenantId, cancellationToken);
    }
    
    #region Logs
    
    /// <summary>
    /// The following entries use fixed event ids so log filters can match them.
    /// </summary>
    [LoggerMessage(
                EventId = 1645055075,
                EventName = "LogProtocolTypeNotEnabled",
                Level = LogLevel.Error,
                Message = "Cannot start on demand filtered discovery because the required protocol type is not enabled"
            )]
    private partial void LogProtocolTypeNotEnabled();

    [LoggerMessage(
                EventId = 1321753188,
                EventName = "LogDiscoveryDataInitializationFailed",
                Level = LogLevel.Error,
                Message = "DiscoveryData cannot be initialized when starting on demand filtered discovery"
            )]
    private partial void LogDiscoveryDataInitializationFailed();

    /// <summary>
    /// Takes the cancellation exception so its details are kept with the entry.
    /// </summary>
    [LoggerMessage(
                EventId = 1775473194,
                EventName = "LogOnDemandDiscoveryCancelled",
                Level = LogLevel.Information,
                Message = "On demand filtered discovery cancelled"
            )]
    private partial void LogOnDemandDiscoveryCancelled(Exception ex);
    
    [LoggerMessage(
                EventId = 392141230,
                EventName = "LogFilteredDiscoveryError",
                Level = LogLevel.Error,
                Message = "Unable to start on demand filtered discovery"
            )]
    private partial void LogFilteredDiscoveryError(Exception ex);
    
    [LoggerMessage(
        EventId = 79171943,
        EventName = "LogProcessingPage",
        Level = LogLevel.Debug,
        Message = "Processing page: StartIndex={StartIndex}, PageSize={PageSize}, Retrieved={Count} files"
    )]
    private partial void LogProcessingPage(int startIndex, int pageSize, int count);

    /// <summary>
    /// Debug level, so it is written only when debug logging is on.
    /// </summary>
    [LoggerMessage(
        EventId = 774576294,
        EventName = "LogFilteredDiscoveryCompletion",
        Level = LogLevel.Debug,
        Message = "Completed filtered discovery: Total processed={ProcessedCount} files"
    )]
    private partial void LogFilteredDiscoveryCompletion(int processedCount);
    
    /// <summary>
    /// Written at Information level once for every file the loop hands to ProcessFile.
    /// </summary>
    [LoggerMessage(
        EventId = 1228257716,
        EventName = "LogProcessingFile",
        Level = LogLevel.Information,
        Message = "Processing file ID {FileId} in scan {ScanId}"
    )]
    private partial void LogProcessingFile(string fileId, string scanId);
    
    /// <summary>
    /// Written when the per-page scan check finds a cancelled state.
    /// </summary>
    [LoggerMessage(
        EventId = 1917290281,
        EventName = "LogScanCancelled",
        Level = LogLevel.Information,
        Message = "Scan {ScanId} cancelled during on demand filtered discovery"
    )]
    private partial void LogScanCancelled(string scanId);

    #endregion

}
