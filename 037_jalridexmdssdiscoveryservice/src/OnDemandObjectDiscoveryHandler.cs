/*
 * Handles an on-demand discovery event for database-mode scans. It resolves per-event services
 * from a fresh DI scope and loads the scan's discovery data once. It then queues one object
 * discovery request for each listed file id. Each file is looked up, skipped if a move or delete
 * remediation was applied, reset for processing, serialized to JSON and published, and a failure
 * on one file marks only that object as failed. After the loop a statistics orchestration event is
 * published, while an error escaping the loop marks the scan's discovery and scanning as failed.
 */
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.logging.client;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.database.common;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
public partial class OnDemandObjectDiscoveryHandler(IServiceScopeFactory serviceScopeFactory, IEventBusService eventBus, ILogger<OnDemandObjectDiscoveryHandler> logger) : ObjectDiscoveryEventHandlerBase<OnDemandObjectDiscoveryHandler>(eventBus, logger), IEventHandler<OnDemandDiscoveryEvent>
{
    public async Task Handle(OnDemandDiscoveryEvent eventMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // One scope serves the whole event and is disposed when Handle returns, so its services
        // are passed into the per-file method instead of being resolved again.
        using var scope = serviceScopeFactory.CreateScope();
        var fileRepository = scope.ServiceProvider.GetRequiredService<IFileRepository>();
        var discoveryDataProvider = scope.ServiceProvider.GetRequiredService<IDiscoveryDataProvider>();
        var traceService = scope.ServiceProvider.GetRequiredService<jalridex.mdss.optel.ITraceService>();
        var objectEntryService = scope.ServiceProvider.GetRequiredService<IObjectEntryService>();
        var scopedProcessLogService = scope.ServiceProvider.GetRequiredService<IProcessLogService>();
        var scopedOnDemandScanLogService = scope.ServiceProvider.GetRequiredService<IOnDemandScanLogService>();

        using var tracer = traceService.StartActiveSpan("DiscoveryEventHandler");
        tracer.AddAttribute("Discovery_Type", "OnDemand_Object_Discovery");

        scope.ServiceProvider.GetRequiredService<ITenantProvider>().SetTenantId(eventMessage.TenantId);

        // Events of any other discovery mode are ignored without a log entry.
        if (eventMessage.DiscoveryInformation.DiscoveryMode != DiscoveryMode.Database)
        {
            return;
        }

        if (!eventMessage.DiscoveryInformation.StorageProtocolType.IsEnabled())
        {
            LogProtocolTypeNotEnabled();
            return;
        }

        // Loaded once for all files. A null result ends handling with an error log and leaves the
        // scan state unchanged.
        var discoveryData = await discoveryDataProvider.GetDiscoveryData(eventMessage.ScanId, cancellationToken);

        if (discoveryData == null)
        {
            LogDiscoveryDataInitializationFailed();
            return;
        }

        // An empty or whitespace partition on the incoming event is filled in place from the scan,
        // so every per-file request built from it carries the scan's partition.
        if (string.IsNullOrWhiteSpace(eventMessage.DiscoveryInformation.ScanPartition))
        {
            eventMessage.DiscoveryInformation.ScanPartition = discoveryData.Scan.ScanPartition;
        }

        try
        {
            // Files run one after another. A missing or failing file does not stop the loop,
            // except for a cancellation seen at the start of a file.
            foreach (var fileId in eventMessage.FileIds)
            {
                await ProcessFileForDiscovery(fileId, eventMessage, discoveryData, fileRepository, 
                    objectEntryService, scopedProcessLogService, scopedOnDemandScanLogService, cancellationToken);
            }

            // Asks for a stats refresh without a report once all files are queued. A new version 7
            // Guid gives each trigger its own time-ordered identifier.
            var triggerStatisticsOrchestrationEvent = new TriggerStatisticsOrchestrationEvent
            {
                ScanId = eventMessage.ScanId,
                ScanType = discoveryData.Scan.ScanType,
                ShouldGenerateReport = false,
                ShouldRefreshStats = true,
                StatisticsIdentifier = Guid.CreateVersion7().ToString(),
                TenantId = eventMessage.TenantId
            };
            await EventBus.PublishTriggerStatisticsOrchestrationEvent(triggerStatisticsOrchestrationEvent,cancellationToken);
        }
        catch (OperationCanceledException ex)
        {
            LogDiscoveryCancelled(ex);
        }
        catch (Exception ex)
        {
            // Any error other than cancellation from the loop or the publish marks both discovery
            // and scanning as failed.
            await SetDiscoveryAndScanState(eventMessage.ScanId, eventMessage.TenantId, DiscoveryState.Failed, ScanningState.Failed, cancellationToken);
            LogDiscoveryFailed(ex);
        }
    }

    private async Task ProcessFileForDiscovery(
        string fileId,
        OnDemandDiscoveryEvent eventMessage,
        DiscoveryData discoveryData,
        IFileRepository fileRepository,
        IObjectEntryService objectEntryService,
        IProcessLogService scopedProcessLogService,
        IOnDemandScanLogService scopedOnDemandScanLogService,
        CancellationToken cancellationToken)
{
        // This check sits outside the try below, so it propagates to Handle's cancellation catch
        // and ends the remaining files. A cancellation raised inside the try is caught there and
        // marks this file as failed.
        cancellationToken.ThrowIfCancellationRequested();

        var fileEntity = await fileRepository.GetById(fileId, cancellationToken);
        // A missing entity gives a null DTO, which is logged as not found and skipped without
        // marking anything as failed.
        var file = fileEntity?.ToFileDto();

        if (file == null)
        {
            LogFileNotFound(fileId, eventMessage.ScanId);
            return;
        }

        try
        {
            // Checked before the reset, so a moved or deleted object is recorded as skipped and is
            // never reset or re-queued.
            if (HasAnyMoveOrDeleteRemediationApplied(file))
            {
                await scopedProcessLogService.LogFileSkipped(file, discoveryData.Scan, discoveryData.Storage, "File was moved or deleted by previous remediation action applied", cancellationToken);
                LogSkippingMovedOrDeletedFile(fileId, eventMessage.ScanId);
                return;
            }

            // A false result ends this file with only a log entry; the object entry is not marked
            // as failed.
            if (!await objectEntryService.ResetObjectProcessing(file, discoveryData.ScanWorkflowSnapshotDto, cancellationToken))
            {
                LogResetProcessingFailed(fileId, eventMessage.ScanId);
                return;
            }

            var serializedFile = JsonParser<FileDto>.Serialize(file);
            // With no payload to send, a null result marks the entry as failed with
            // FileSerializationFailedException.
            if (serializedFile == null)
            {
                LogSerializationFailed();
                await objectEntryService.SetObjectEntryAsFailed(file, new FileSerializationFailedException(), cancellationToken);
                return;
            }

            var objectDiscoveryInformation = CreateObjectDiscoveryInformation(eventMessage.DiscoveryInformation, serializedFile);
            // The user action is logged only after serialization succeeds. The request is then
            // published with the scan's priority and the Object label.
            await scopedOnDemandScanLogService.LogActionOnDemandScan(file, eventMessage.UserInfo, cancellationToken);
            await PublishRequestDiscoveryEvent(discoveryData, objectDiscoveryInformation, discoveryData.Scan.Priority, "Object", eventMessage.TenantId, cancellationToken);
        }
        catch (Exception ex)
        {
            LogProcessingFileFailed(fileId, eventMessage.ScanId, ex);
            // Any later failure, including a failed publish, marks this entry as failed with the
            // exception and lets Handle go on to the next file.
            await objectEntryService.SetObjectEntryAsFailed(file, ex, cancellationToken);
        }
    }
    
    [LoggerMessage(Level = LogLevel.Error, Message = "Cannot start on demand file discovery because the required protocol type is not enabled")]
    private partial void LogProtocolTypeNotEnabled();

    [LoggerMessage(Level = LogLevel.Error, Message = "DiscoveryData cannot be initialized when starting on demand file discovery")]
    private partial void LogDiscoveryDataInitializationFailed();

    [LoggerMessage(Level = LogLevel.Information, Message = "On demand file discovery cancelled")]
    private partial void LogDiscoveryCancelled(Exception ex);

    [LoggerMessage(Level = LogLevel.Error, Message = "Unable to start on demand file discovery")]
    private partial void LogDiscoveryFailed(Exception ex);  

    [LoggerMessage(Level = LogLevel.Error, Message = "File with ID {FileId} not found for on demand discovery in scan {ScanId}")]
    private partial void LogFileNotFound(string fileId, string scanId);
}
