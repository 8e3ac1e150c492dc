/*
 * Takes a finished-discovery event for a file found by a discovery scan and turns it into stored
 * entries and ready-for-scan events. It stops early if the scan is cancelled, the event has no
 * download information, the object is judged already processed, or the scan has no workflow id.
 * Otherwise it adds or updates the object's identity record and sends a DatasetFileBuilderRequest
 * through MediatR. On a skip result it may publish an event and stop; otherwise it finds or
 * creates a file entry and publishes its ready-for-scan event. Each file version on the event then
 * gets its own identity, version entry and event, stamped with the parent file's scan-completed
 * time.
 */
using Microsoft.Extensions.DependencyInjection;
using MediatR;
using Serilog;

using jalridex.mdcs.common;

using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.discovery;

using jalridex.mdss.optel;
using System.Diagnostics;

namespace jalridex.mdss.discovery.service;

/// <summary>
/// The constructor parameters are copied into readonly fields below, and the handler holds no other
/// state of its own.
/// </summary>
internal sealed class ObjectDiscoveryFinishedDiscoveryHandler(
    ICommonLogAggregator commonLogAggregator,
    IObjectIdentityService objectIdentityService,
    IObjectEntryService objectEntryService,
    IDiscoveredObjectEventPublisher discoveredObjectEventPublisher,
    IFileProcessedValidationService fileProcessedValidationService,
    IMediator mediator,
    ITraceService traceService,
    jalridex.mdss.eventbus.common.IEventBusTenantProvider eventBusTenantProvider
) : IObjectDiscoveryFinishedHandler
{
    private readonly ICommonLogAggregator _commonLogAggregator = commonLogAggregator;
    private readonly IObjectIdentityService _objectIdentityService = objectIdentityService;
    private readonly IObjectEntryService _objectEntryService = objectEntryService;
    private readonly IDiscoveredObjectEventPublisher _discoveredObjectEventPublisher = discoveredObjectEventPublisher;
    private readonly IFileProcessedValidationService _fileProcessedValidationService = fileProcessedValidationService;
    private readonly IMediator _mediator = mediator;
    private readonly ITraceService _traceService = traceService;
    private readonly jalridex.mdss.eventbus.common.IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    /// <summary>
    /// The steps must run in this order. The identity step comes first because the builder request
    /// receives the existing identity, and the file entry needs the identity id and hash. The file
    /// event is published before any version is handled.
    /// </summary>
    public async Task Handle(
        DiscoveryData discoveryData,
        ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        CancellationToken cancellationToken
    )
    {
        // Cancellation is checked before the span is opened, so a cancelled call leaves no
        // "HandleFinished" span.
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("HandleFinished", kind: ActivityKind.Server);
        tracer.AddAttribute("Finished_Type", "Discovery_ObjectFinishedDiscoveryHandler");
        // If the scan was cancelled, we can skip the processing of the file
        if (IsScanCancelled(discoveryData))
        {
            Log.Information("Scan with ID {ScanId} and {ExecutionId} was already cancelled", discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
            return;
        }

        // A null result covers both missing download information and an object judged already
        // processed; in either case nothing is built or published.
        var processingInput = await TryGetProcessingInputAsync(discoveryData, objectDiscoveryFinishedEvent, cancellationToken);
        if (processingInput is null)
        {
            return;
        }
        // This check runs after TryGetProcessingInputAsync, so a scan without a workflow id still
        // has its object identity added or updated before the handler returns.
        if (!HasWorkflowId(discoveryData))
        {
            return;
        }

        var response = await _mediator.Send(
            new DatasetFileBuilderRequest(
                processingInput.ObjectInformation,
                discoveryData,
                processingInput.ExistingObjectIdentity
            ),
            cancellationToken
        );

        // A true result ends the handler here, so a skipped file gets no file entry from this
        // method and its versions are not handled.
        if (await TryPublishSkippedFileAsync(response, processingInput.DownloadObjectInformation, discoveryData, objectDiscoveryFinishedEvent, cancellationToken))
        {
            return;
        }

        var createdFileDto = await GetOrCreateFileEntryAsync(response, processingInput, discoveryData, objectDiscoveryFinishedEvent, cancellationToken);

        await PublishObjectReadyForScanEventAsync(createdFileDto.Id, ObjectType.File, processingInput.DownloadObjectInformation, discoveryData, objectDiscoveryFinishedEvent, cancellationToken);

        // Every version receives the scan-completed time of the file entry just fetched or
        // created, so all versions share the parent's value.
        await CreateFileVersionEntryAndPublishEvent(
            discoveryData,
            objectDiscoveryFinishedEvent,
            processingInput.ProcessingType,
            createdFileDto.FileProcessingDetails.ScanCompletedTime,
            cancellationToken
        );
    }

    /// <summary>
    /// Either state set to Cancelled is enough to skip the file, even if the other state is not
    /// cancelled.
    /// </summary>
    private static bool IsScanCancelled(DiscoveryData discoveryData)
    {
        return discoveryData.Scan.DiscoveryState == DiscoveryState.Cancelled ||
               discoveryData.Scan.ScanningState == ScanningState.Cancelled;
    }

    /// <summary>
    /// A null, empty or whitespace-only WorkflowId counts as missing and is logged at Information
    /// level, not as a warning.
    /// </summary>
    private static bool HasWorkflowId(DiscoveryData discoveryData)
    {
        if (!string.IsNullOrWhiteSpace(discoveryData.Scan.WorkflowId))
        {
            return true;
        }

        Log.Information("WorkflowId is missing from scan {ScanId}", discoveryData.Scan.Id);
        return false;
    }

    private async Task<ObjectProcessingInput?> TryGetProcessingInputAsync(
        DiscoveryData discoveryData,
        ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        CancellationToken cancellationToken
    )
    {
        var scan = discoveryData.Scan;
        var objectInformation = objectDiscoveryFinishedEvent.ObjectInformation;
        var downloadObjectInformation = objectDiscoveryFinishedEvent.DownloadObjectInformation;
        // Without download information there is nothing to hand to the scanner, so the method
        // returns before any identity lookup or write.
        if (downloadObjectInformation is null)
        {
            Log.Warning("DownloadObjectInformation is null for object at path {Path} in scan {ScanId}", objectInformation.Path, scan.Id);
            return null;
        }

        // A false result from ValidateFileProcessed is the case handled as already processed: it
        // is logged and no processing input is returned.
        var fileAlreadyProcessed = await _fileProcessedValidationService.ValidateFileProcessed(scan, objectInformation, cancellationToken);
        if (!fileAlreadyProcessed)
        {
            await LogAlreadyProcessedObject(objectInformation, cancellationToken);
            return null;
        }

        // Add a File Scan process to the db
        // if it's existent, use that, if none, create a new one.
        // Stored under the processing type that 021 and the remediations look the identity up by.
        var processingType = scan.GetProcessingType();

        // The hash is built from the object information together with the storage id, so identical
        // object data in another storage gives a different input to the lookup.
        var objectIdentityHash = _objectIdentityService.CreateObjectIdentityHash(objectInformation, scan.StorageId);

        var existingObjectIdentity = await _objectIdentityService.GetExistingObjectIdentity(
            objectInformation,
            objectIdentityHash,
            scan.StorageId,
            processingType,
            cancellationToken
        );

        // With no existing identity a new one is added; otherwise the existing one is updated with
        // the scan and the folder-discovered time. The hash returned by the service, not the local
        // one, is the one carried forward.
        var (added, objectIdentityId, objectIdentityHash2) = existingObjectIdentity is null
            ? await _objectIdentityService.AddObjectIdentity(objectInformation, scan, processingType, cancellationToken)
            : await _objectIdentityService.UpdateObjectIdentity(existingObjectIdentity, scan, objectDiscoveryFinishedEvent.FolderDiscoveredTime, cancellationToken);

        // When neither the add nor the update reports a change, the object is handled as already
        // processed and the caller stops.
        if (!added)
        {
            await LogAlreadyProcessedObject(objectInformation, cancellationToken);
            return null;
        }

        return new ObjectProcessingInput(
            objectInformation,
            downloadObjectInformation,
            existingObjectIdentity,
            objectIdentityId,
            objectIdentityHash2,
            processingType
        );
    }

    private async Task<bool> TryPublishSkippedFileAsync(
        DatasetFileBuilderResponse response,
        DownloadObjectInformation downloadObjectInformation,
        DiscoveryData discoveryData,
        ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        CancellationToken cancellationToken
    )
    {
        // Only an Ok result that also asks to skip the file scan counts as a skip; every other
        // case returns false so the caller goes on to create the file entry.
        if (response.Result != HandlerResponse.ResultType.Ok || !response.ShouldSkipFileScan)
        {
            return false;
        }

        // With this environment setting on, the skip is reported as handled without publishing any
        // ready-for-scan event for the file.
        if (EnvironmentVariable.ExperimentalMetadataHashLookupScanning)
        {
            return true;
        }

        // The event uses the id of the FileDto that the builder returned, since no entry is
        // created on this path.
        await PublishObjectReadyForScanEventAsync(response.FileDto.Id, ObjectType.File, downloadObjectInformation, discoveryData, objectDiscoveryFinishedEvent, cancellationToken);
        return true;
    }

    private async Task<FileDto> GetOrCreateFileEntryAsync(
        DatasetFileBuilderResponse response,
        ObjectProcessingInput processingInput,
        DiscoveryData discoveryData,
        ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        CancellationToken cancellationToken
    )
    {
        // A non-Ok builder result does not stop processing. It is logged, and then forces the
        // existing-entry lookup below.
        if (response.Result != HandlerResponse.ResultType.Ok)
        {
            Log.Warning("DatasetFileBuilder returned {Result} for object {Path}, checking for existing file entry before creating new one", response.Result, processingInput.ObjectInformation.Path);
        }

        FileDto? existingFile = null;
        // The lookup runs only when the parent was retried or the build failed. In those cases an
        // entry already stored for this identity and scan is reused instead of creating a second
        // one; otherwise a new entry is always created.
        if (objectDiscoveryFinishedEvent.WasParentRetried || response.Result != HandlerResponse.ResultType.Ok)
        {
            existingFile = await _objectEntryService.GetFileByObjectIdentityIdAndScanId(
                processingInput.ObjectIdentityId, discoveryData.Scan.Id, cancellationToken);
        }

        return existingFile ?? await _objectEntryService.CreateFileEntry(
            discoveryData.Scan,
            discoveryData.Storage,
            discoveryData.ScanWorkflowSnapshotDto,
            processingInput.ObjectInformation,
            processingInput.ObjectIdentityId,
            processingInput.ObjectIdentityHash,
            cancellationToken
        );
    }

    /// <summary>
    /// The event is built with an empty password list, the event's message priority and the tenant
    /// id from the event-bus tenant provider.
    /// </summary>
    private async Task PublishObjectReadyForScanEventAsync(
        string objectId,
        ObjectType objectType,
        DownloadObjectInformation downloadObjectInformation,
        DiscoveryData discoveryData,
        ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        CancellationToken cancellationToken
    )
    {
        await _discoveredObjectEventPublisher.PublishObjectReadyForScanEvent(
            EventsCreateHelper.Create(objectId, objectType, downloadObjectInformation, discoveryData.ScanWorkflowSnapshotDto, [], objectDiscoveryFinishedEvent.MessagePriority, _eventBusTenantProvider.TenantId),
            discoveryData.ScanWorkflowSnapshotDto,
            cancellationToken
        );
    }

    /// <summary>
    /// A null version list does nothing. Versions are handled one at a time, each entry created and
    /// then published before the next begins.
    /// </summary>
    private async Task CreateFileVersionEntryAndPublishEvent(
        DiscoveryData discoveryData,
        ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        ProcessingType processingType,
        DateTime fileScanCompletedTime,
        CancellationToken cancellationToken
    )
    {
        if (objectDiscoveryFinishedEvent.FileVersionsInformation is null)
        {
            return;
        }

        // Iterate through the file versions
        foreach (var version in objectDiscoveryFinishedEvent.FileVersionsInformation)
        {
            // Add a file version entry to the db
            var createdFileVersionDto = await CreateFileVersionEntry(
                discoveryData,
                objectDiscoveryFinishedEvent,
                version.ObjectInformation,
                processingType,
                fileScanCompletedTime,
                cancellationToken
            );

            // Publish the ready-for-scan event for the file version
            await PublishObjectReadyForScanEventAsync(createdFileVersionDto.Id, ObjectType.FileVersion, version.DownloadObjectInformation, discoveryData, objectDiscoveryFinishedEvent, cancellationToken);
        }
    }

    /// <summary>
    /// This repeats the parent's add-or-update identity step for the version. Here the added flag
    /// is not checked, so a version entry is created whether or not the identity changed.
    /// </summary>
    private async Task<FileVersionDto> CreateFileVersionEntry(
        DiscoveryData discoveryData,
        ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        ObjectInformation objectInformation,
        ProcessingType processingType,
        DateTime fileScanCompletedTime,
        CancellationToken cancellationToken
    )
    {
        // Create the file version hash to identify the unique file version
        var objectIdentityHash = _objectIdentityService.CreateObjectIdentityHash(
            objectInformation,
            discoveryData.Scan.StorageId
        );

        // If the file version exists, update it, otherwise, create a new one
        var existingObjectVersionIdentity = await _objectIdentityService.GetExistingObjectIdentity(
            objectInformation,
            objectIdentityHash,
            discoveryData.Scan.StorageId,
            processingType,
            cancellationToken
        );

        var (added, objectIdentityId, objectIdentityHash2) = existingObjectVersionIdentity is null
            ? await _objectIdentityService.AddObjectIdentity(objectInformation, discoveryData.Scan, processingType, cancellationToken)
            : await _objectIdentityService.UpdateObjectIdentity(existingObjectVersionIdentity, discoveryData.Scan, objectDiscoveryFinishedEvent.FolderDiscoveredTime, cancellationToken);

        return await _objectEntryService.CreateFileVersionEntry(
            discoveryData.Scan,
            discoveryData.Storage,
            discoveryData.ScanWorkflowSnapshotDto,
            objectInformation,
            objectIdentityId,
            objectIdentityHash2,
            fileScanCompletedTime,
            cancellationToken);
    }

    /// <summary>
    /// Repeated "already processed" messages are throttled through the common log aggregator, keyed
    /// per scan and path.
    /// </summary>
    private async Task LogAlreadyProcessedObject(
        ObjectInformation objectInformation,
        CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("LogAlreadyProcessedObject", kind: ActivityKind.Server);
        var message = $"File {objectInformation.Name} (Path: {objectInformation.Path}; Hash: {objectInformation.Hash}; LastModified: {objectInformation.LastModified}) already processed";
        // The key is plain concatenation; for example ScanId "s1" and Path "/a.txt" give
        // "s1/a.txt", with no separator between the two parts.
        var key = objectInformation.ScanId + objectInformation.Path;

        // Ask the common log aggregator whether this message should be logged
        if (await _commonLogAggregator.ShouldLog(objectInformation.ScanId, key, message, cancellationToken))
        {
            Log.Information(
                "File {ObjectName} (Path: {ObjectPath}; Hash: {ObjectHash}; LastModified: {LastModified}) already processed",
                objectInformation.Name,
                objectInformation.Path,
                objectInformation.Hash,
                objectInformation.LastModified
            );
        }
    }

    /// <summary>
    /// Bundles the identity results from TryGetProcessingInputAsync so Handle can pass them to the
    /// builder request, the entry creation and the event publishing.
    /// </summary>
    private sealed record ObjectProcessingInput(
        ObjectInformation ObjectInformation,
        DownloadObjectInformation DownloadObjectInformation,
        ObjectIdentityDto? ExistingObjectIdentity,
        string ObjectIdentityId,
        string ObjectIdentityHash,
        ProcessingType ProcessingType
    );
}
