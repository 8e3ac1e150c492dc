/*
 * Runs the discovery side of the service on an event bus: OnStarted subscribes one handler per
 * discovery event and RPC, and each handler creates its own DI scope, sets the tenant from the
 * event, opens a trace span and loads DiscoveryData for the scan before acting. A full or folder
 * start gives the scan a new execution id in the scan record and in the hash cache, marks it in
 * progress, and publishes a RequestDiscoveryEvent carrying JSON for the scan, storage, account and
 * workflow. Finish events whose execution id no longer matches are dropped, and their subfolders
 * are republished as new start events. Cache entries under the scan's discovery pattern record
 * in-progress folders and objects and are removed on completion, on stop and per object. Scan
 * state changes go through PublishUpdateScanRpcEventIfChanged, which publishes only when
 * HasPropertyChanged reports a difference.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;
using System.Diagnostics;
using AccountDto = jalridex.mdss.core.infrastructure.AccountDto;
using ProcessActionType = jalridex.mdss.core.infrastructure.ProcessActionType;
using ScanningState = jalridex.mdss.core.infrastructure.ScanningState;
using StorageProtocolType = jalridex.mdss.discovery.StorageProtocolType;

namespace jalridex.mdss.discovery.service;

/// <summary>
/// Keeps only constructor-injected services and the hash cache service as fields. Per-event data
/// lives in DiscoveryData and in the DI scope each handler creates, so handlers share no mutable
/// fields.
/// </summary>
internal sealed class DiscoveryService : IDiscoveryService
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventHandler<OnDemandDiscoveryEvent> _onDemandDiscoveryEventHandler;
    private readonly IEventHandler<OnDemandFilteredDiscoveryEvent> _onDemandFilteredDiscoveryEventHandler;
    private readonly IEventHandler<WebHookDiscoveryObjectEvent> _webHookDiscoveryObjectHandler;
    /// <summary>
    /// Created once in the constructor and shared by every handler, so all cache keys and hash
    /// fields are read and written through this single instance.
    /// </summary>
    private readonly ICacheHashService _cacheHashService;
    private readonly IEventBusService _eventBusService;
    /// <summary>
    /// Shared by the handlers' cancel and fail checks; the two placeholders are filled positionally
    /// with Scan.Id and Scan.ExecutionId.
    /// </summary>
    private const string CancelledScanLogMessage = "Scan with ID {ScanId} and {ExecutionId} was already cancelled";
    private const string FailedScanLogMessage = "Scan with ID {ScanId} and {ExecutionId} failed";


    /// <summary>
    /// The constructor only stores dependencies and asks the factory for the hash service; no
    /// subscriptions happen until OnStarted is called.
    /// </summary>
    public DiscoveryService(IEventBusService eventBusService,
        IServiceScopeFactory serviceScopeFactory,
        ICacheServiceFactory cacheServiceFactory,
        IEventHandler<OnDemandDiscoveryEvent> onDemandDiscoveryEventHandler,
        IEventHandler<OnDemandFilteredDiscoveryEvent> onDemandFilteredDiscoveryEventHandler,
        IEventHandler<WebHookDiscoveryObjectEvent> webHookDiscoveryObjectHandler)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _onDemandDiscoveryEventHandler = onDemandDiscoveryEventHandler;
        _onDemandFilteredDiscoveryEventHandler = onDemandFilteredDiscoveryEventHandler;
        _webHookDiscoveryObjectHandler = webHookDiscoveryObjectHandler;
        _cacheHashService = cacheServiceFactory.CreateHashService();
        _eventBusService = eventBusService;
    }

    /// <summary>
    /// Must run before any discovery event is handled. It registers thirteen subscriptions one
    /// after another, and a failure in one leaves the later ones unregistered. Three of them
    /// (webhook object, on-demand and filtered on-demand) go straight to injected IEventHandler
    /// instances instead of methods in this class.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only once, before the first subscription; later cancellation is
        // left to each subscribe call.
        cancellationToken.ThrowIfCancellationRequested();
        await _eventBusService.SubscribeToStartDiscoveryEvent(StartDiscoveryEventHandler, cancellationToken);
        await _eventBusService.SubscribeToFolderDiscoveryEvent(FolderDiscoveryEventHandler, cancellationToken);
        await _eventBusService.SubscribeToWebHookDiscoveryObjectEvent(_webHookDiscoveryObjectHandler.Handle, cancellationToken);
        await _eventBusService.SubscribeToDiscoveryRequestFinishedEvent(DiscoveryRequestFinishedEventHandler,
            cancellationToken);
        await _eventBusService.SubscribeToObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEventHandler,
            cancellationToken);
        await _eventBusService.SubscribeToObjectDiscoveryFailedEvent(ObjectDiscoveryFailedEventHandler,
            cancellationToken);
        await _eventBusService.SubscribeToDiscoveryCompletedEvent(HandleDiscoveryComplete, cancellationToken);
        await _eventBusService.SubscribeToDownloadObjectInformationGenerationRpcEvent(DownloadInformationGenerationHandler,
            cancellationToken);
        await _eventBusService.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken);
        await _eventBusService.SubscribeToOnDemandDiscoveryEvent(_onDemandDiscoveryEventHandler.Handle, cancellationToken);
        await _eventBusService.SubscribeToOnDemandFilteredDiscoveryEvent(_onDemandFilteredDiscoveryEventHandler.Handle, cancellationToken);
        await _eventBusService.SubscribeToGraphDeltaChangesRpcEvent(GraphDeltaChangesRpcEventHandler,
            cancellationToken);
        await _eventBusService.SubscribeToReconfigureTelemetryEvent(ReconfigureTelemetryEventHandler,
            cancellationToken);
    }

    /// <summary>
    /// Handles a folder-level start. Unlike StartDiscoveryEventHandler, it always restamps the
    /// execution id, marks the scan running and logs a Started process status, whatever the
    /// discovery mode or current state, and then publishes a RequestDiscoveryEvent for the folder.
    /// </summary>
    private async Task FolderDiscoveryEventHandler(StartDiscoveryEvent folderDiscoveryEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The scope and every scoped service resolved from it are disposed when the handler
        // returns, so each event gets fresh scoped instances.
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var processLogService = scope.ServiceProvider.GetRequiredService<IProcessLogService>();
        var discoveryDataProvider = scope.ServiceProvider.GetRequiredService<IDiscoveryDataProvider>();
        var storageDiscoveryAlgorithm = scope.ServiceProvider.GetRequiredService<IStorageDiscoveryAlgorithm>();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();

        using var tracer =
            traceService.StartActiveSpan("DiscoveryEventHandler",
                ActivityKind.Server);
        tracer.AddAttribute("Discovery_Type",
            "Folder_Discovery");

        // The tenant is set before any provider call, so the data lookups and publishes below run
        // for the event's tenant.
        tenantProvider.SetTenantId(folderDiscoveryEvent.TenantId);
        try
        {
            // A disabled protocol ends the handler after a log entry, without touching the scan
            // state or the cache.
            if (!folderDiscoveryEvent.DiscoveryInformation.StorageProtocolType.IsEnabled())
            {
                Log.Error(
                    "Cannot start folder discovery for scan with ID {ScanId} because the requested protocol type is not enabled.",
                    folderDiscoveryEvent.ScanId);
                return;
            }

            var discoveryData =
                await discoveryDataProvider.GetDiscoveryData(folderDiscoveryEvent.ScanId, cancellationToken);

            // A missing scan, storage or related record also just logs and returns; the scan is
            // not marked failed on this path.
            if (discoveryData == null)
            {
                Log.Error(
                    "DiscoveryData cannot be initialized when starting folder discovery for scan with ID {ScanId}",
                    folderDiscoveryEvent.ScanId);
                return;
            }

            // scenario: at least a worker is still running which leads to a cached scan id => update cache with new execution id, restart scan
            await UpdateExecutionIdAndScanStateCache(
                scope, storageDiscoveryAlgorithm, discoveryData, cancellationToken);

            // Runs after the execution id is restamped, so the scan serialized below carries both
            // the new id and the InProgress states set on the local DTO.
            await SetDiscoveryAndScanStateToRunning(scope, discoveryData, cancellationToken);

            LogDiscoveryInformationDetails(folderDiscoveryEvent.DiscoveryInformation, discoveryData.Scan,
                discoveryData.Storage);

            await processLogService.LogProcessStatus(discoveryData.Storage, discoveryData.Scan,
                ProcessActionType.Started, cancellationToken);

            if (discoveryData.Scan.DiscoveryState == DiscoveryState.Canceled ||
                discoveryData.Scan.ScanningState == ScanningState.Canceled)
            {
                Log.Information(CancelledScanLogMessage, discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
                return;
            }

            if (discoveryData.Scan.DiscoveryState == DiscoveryState.Failed ||
                discoveryData.Scan.ScanningState == ScanningState.Failed)
            {
                Log.Information(FailedScanLogMessage, discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
                return;
            }

            // Each of the four DTOs is serialized to a JSON string. A null from any one of them
            // stops the handler before anything is published.
            var scanMetadata = JsonParser<ScanDto>.Serialize(discoveryData.Scan);
            var storageMetadata = JsonParser<NewStorage>.Serialize(discoveryData.Storage);
            var accountMetadata = JsonParser<AccountDto>.Serialize(discoveryData.Account);
            var workflowMetadata = JsonParser<WorkflowDto>.Serialize(discoveryData.Workflow);

            if (scanMetadata == null || storageMetadata == null || workflowMetadata == null || accountMetadata == null)
            {
                Log.Error(
                    "ScanMetadata or StorageMetadata or AccountMetadata or WorkflowMetadata cannot be serialized when starting folder discovery for scan with ID {ScanId}",
                    folderDiscoveryEvent.ScanId);
                return;
            }

            // The event's DiscoveryInformation, priority and tenant are passed through unchanged;
            // only the metadata strings come from the freshly loaded data.
            await _eventBusService.PublishRequestDiscoveryEvent(
                new RequestDiscoveryEvent
                {
                    ScanMetadata = scanMetadata,
                    AccountMetadata = accountMetadata,
                    StorageMetadata = storageMetadata,
                    DiscoveryInformation = folderDiscoveryEvent.DiscoveryInformation,
                    WorkflowMetadata = workflowMetadata,
                    MessagePriority = folderDiscoveryEvent.MessagePriority,
                    TenantId = folderDiscoveryEvent.TenantId
                }, cancellationToken);
        }
        catch (OperationCanceledException e)
        {
            // Cancellation is only logged; the scan state is left as it was.
            Log.Information(e, "FolderDiscovery cancelled");
        }
        catch (Exception e)
        {
            // Any other failure marks both states Failed with a stop-time update, which for a
            // non-ScanJob scan becomes a ScanCompletedEvent. An exception thrown by this call
            // itself escapes the handler.
            await SetDiscoveryAndScanState(scope, folderDiscoveryEvent.ScanId,
                DiscoveryState.Failed, ScanningState.Failed, true, folderDiscoveryEvent.TenantId,
                cancellationToken: cancellationToken);
            Log.Error(e, "Unable to start folder discovery for scan with ID {ScanId}", folderDiscoveryEvent.ScanId);
        }
    }

    /// <summary>
    /// Handles storage-level and directory start events. Only FullDiscovery restamps the execution
    /// id and marks the scan running, and it refuses a scan that is already InProgress. Directory
    /// events are checked against the current execution id. Remaining cancel and fail states are
    /// checked before the request is published.
    /// </summary>
    private async Task StartDiscoveryEventHandler(StartDiscoveryEvent startDiscoveryEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var processLogService = scope.ServiceProvider.GetRequiredService<IProcessLogService>();
        var storageDiscoveryAlgorithm = scope.ServiceProvider.GetRequiredService<IStorageDiscoveryAlgorithm>();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        var discoveryDataProvider = scope.ServiceProvider.GetRequiredService<IDiscoveryDataProvider>();

        using var tracer = traceService.StartActiveSpan("DiscoveryEventHandler",
            ActivityKind.Server);
        tracer.AddAttribute("Discovery_Type",
            "Start_Discovery_Event");
        tenantProvider.SetTenantId(startDiscoveryEvent.TenantId);

        try
        {
            if (!startDiscoveryEvent.DiscoveryInformation.StorageProtocolType.IsEnabled())
            {
                Log.Error(
                    "Cannot start storage discovery for scan with ID {ScanId} because the requested protocol type is not enabled.",
                    startDiscoveryEvent.ScanId);
                return;
            }

            var discoveryData =
                await discoveryDataProvider.GetDiscoveryData(startDiscoveryEvent.ScanId, cancellationToken);

            if (discoveryData == null)
            {
                Log.Error(
                    "DiscoveryData cannot be initialized when starting storage discovery for scan with ID {ScanId}",
                    startDiscoveryEvent.ScanId);
                return;
            }

            // scenario: running new discovery and publishing a start discovery event => skip cache / scan check if we already know it's running => risk of lock contention
            //           D1 [executes] - D2 [hangs] - D3 [hangs]
            //           D1 [starts and already updates cache / scan row] - D2 [dead] - D3 [hangs]
            //           D3 [updates execution id in cache, leading D1 finish event to not match execution id] => discovery will never complete because execution ids finish event won't match
            if (startDiscoveryEvent.DiscoveryInformation.DiscoveryMode == DiscoveryMode.FullDiscovery)
            {
                // A second full start for a running scan is logged and dropped; it neither
                // restamps the id nor changes state.
                if (discoveryData.Scan.DiscoveryState == DiscoveryState.InProgress)
                {
                    Log.Warning(
                        "Scan with ID {ScanId} and execution ID {ExecutionId} is already running",
                        discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
                    return;
                }

                // scenario: at least a worker is still running which leads to a cached scan id => update cache with new execution id, restart scan
                await UpdateExecutionIdAndScanStateCache(
                    scope, storageDiscoveryAlgorithm, discoveryData, cancellationToken);

                await SetDiscoveryAndScanStateToRunning(scope, discoveryData, cancellationToken);
            }

            // A directory start whose ScanExecutionId differs from the scan's current id is
            // dropped. For example, a start event carrying an older id after the scan was
            // restarted with a new GUID is ignored, so work from the old run is not resumed.
            if (startDiscoveryEvent.DiscoveryInformation is DirectoryDiscoveryInformation directoryDiscoveryInformation && IsFromPreviousExecution(
                    scope, directoryDiscoveryInformation.ScanExecutionId, "StartDiscoveryEvent",
                    discoveryData))
            {
                return;
            }

            // Logs the discovery details for every start that reaches this point. A Started
            // process status is added only for storage-level, non-ScanJob starts, so directory
            // starts do not add process log entries.
            await LogDiscoveryStarted(scope, processLogService, startDiscoveryEvent, discoveryData, cancellationToken);

            // For modes other than FullDiscovery, the states here come straight from the loaded
            // scan. That lets a canceled or failed scan stop later directory or on-demand starts.
            if (discoveryData.Scan.DiscoveryState == DiscoveryState.Canceled ||
                discoveryData.Scan.ScanningState == ScanningState.Canceled)
            {
                Log.Information(CancelledScanLogMessage, discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
                return;
            }

            if (discoveryData.Scan.DiscoveryState == DiscoveryState.Failed ||
                discoveryData.Scan.ScanningState == ScanningState.Failed)
            {
                Log.Information(FailedScanLogMessage, discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
                return;
            }

            // The serialization and publishing are delegated to a helper; it returns quietly if
            // any metadata fails to serialize.
            await PublishRequestDiscoveryEvent(startDiscoveryEvent, discoveryData, cancellationToken);
        }
        catch (OperationCanceledException e)
        {
            Log.Information(e, "StartDiscovery cancelled");
        }
        catch (Exception e)
        {
            // Same failure handling as the folder handler: both states Failed with a stop-time
            // update, then the error is logged.
            await SetDiscoveryAndScanState(scope, startDiscoveryEvent.ScanId, DiscoveryState.Failed,
                ScanningState.Failed, true, startDiscoveryEvent.TenantId,
                cancellationToken: cancellationToken);
            Log.Error(e, "Unable to start storage discovery for scan with ID {ScanId}",
                startDiscoveryEvent.ScanId);
        }
    }

    /// <summary>
    /// Builds the RequestDiscoveryEvent from four JSON strings and the start event's own discovery
    /// information, priority and tenant. If any serialization returns null, it logs and returns
    /// without publishing and without changing the scan state.
    /// </summary>
    private async Task PublishRequestDiscoveryEvent(StartDiscoveryEvent startDiscoveryEvent,
        DiscoveryData discoveryData, CancellationToken cancellationToken)
    {
        var scanMetadata = JsonParser<ScanDto>.Serialize(discoveryData.Scan);
        var storageMetadata = JsonParser<NewStorage>.Serialize(discoveryData.Storage);
        var accountMetadata = JsonParser<AccountDto>.Serialize(discoveryData.Account);
        var workflowMetadata = JsonParser<WorkflowDto>.Serialize(discoveryData.Workflow);

        if (scanMetadata == null || storageMetadata == null || workflowMetadata == null || accountMetadata == null)
        {
            Log.Error(
                "ScanMetadata or StorageMetadata or AccountMetadata or WorkflowMetadata cannot be serialized when starting storage discovery for scan with ID {ScanId}",
                startDiscoveryEvent.ScanId);
            return;
        }

        await _eventBusService.PublishRequestDiscoveryEvent(
            new RequestDiscoveryEvent
            {
                ScanMetadata = scanMetadata,
                AccountMetadata = accountMetadata,
                StorageMetadata = storageMetadata,
                DiscoveryInformation = startDiscoveryEvent.DiscoveryInformation,
                WorkflowMetadata = workflowMetadata,
                MessagePriority = startDiscoveryEvent.MessagePriority,
                TenantId = startDiscoveryEvent.TenantId
            }, cancellationToken);
    }

    /// <summary>
    /// Gives a restarted scan a fresh execution id. It removes the old cache entries, sends the new
    /// id to the scan record through the update RPC, copies it onto the local DTO, and recreates
    /// the root-folder hash field and, for non-ScanJob scans, the running marker.
    /// </summary>
    private async Task UpdateExecutionIdAndScanStateCache(IServiceScope scope,
        IStorageDiscoveryAlgorithm storageDiscoveryAlgorithm, DiscoveryData discoveryData,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        var eventBusTenantService = scope.ServiceProvider.GetRequiredService<IEventBusTenantProvider>();

        using var tracer = traceService.StartActiveSpan("UpdateExecutionId", ActivityKind.Server);

        // The pattern is read before ExecutionId is replaced and read again afterwards, so the
        // removal targets whatever key the scan had before this restamp.
        var previousScanPattern = discoveryData.Scan.GetDiscoveryScanPattern();

        // Clear old cache using pattern-based key
        await _cacheHashService.RemoveCacheItem(previousScanPattern, cancellationToken);

        // scan job running is handled differently
        if (discoveryData.Scan.ScanType is not ScanType.ScanJob)
        {
            // Non-ScanJob scans also have a plain key "{pattern}-{ScanType}". With pattern P and
            // scan type X, the key "P-X" is removed here and written again below.
            await _cacheHashService.RemoveCacheItem($"{previousScanPattern}-{discoveryData.Scan.ScanType}",
                cancellationToken);
        }

        // A new GUID string per restart. Finish events stamped with any earlier id fail
        // IsFromPreviousExecution and are dropped.
        var executionId = Guid.NewGuid().ToString();

        // Update scan in DB 
        await PublishUpdateScanRpcEventIfChanged(
            discoveryData.Scan,
            eventBusTenantService.TenantId,
            executionId: executionId,
            cancellationToken: cancellationToken);

        // Assigned only after the update has been published, so the change check in
        // PublishUpdateScanRpcEventIfChanged compares against the previous id.
        discoveryData.Scan.ExecutionId = executionId;
        // Writes a field ending in "-RootFolder-MDSS-Cache-Discovery-InProgress" with value 0 into
        // the hash named by the scan pattern, using the algorithm's cache options. CleanupCache
        // later removes fields from this same hash.
        await _cacheHashService.HashSet(discoveryData.Scan.GetDiscoveryScanPattern() ?? "",
            discoveryData.Scan.GetDiscoveryScanPattern() + "-RootFolder-MDSS-Cache-Discovery-InProgress", 0,
            storageDiscoveryAlgorithm.GetCacheOptions(), cancellationToken);

        if (discoveryData.Scan.ScanType is not ScanType.ScanJob)
        {
            // Writes the "ScanJobRunning" value under "{pattern}-{ScanType}";
            // HandleDiscoveryComplete removes this key when the discovery completes.
            await _cacheHashService.Set($"{discoveryData.Scan.GetDiscoveryScanPattern()}-{discoveryData.Scan.ScanType}",
                "ScanJobRunning", storageDiscoveryAlgorithm.GetCacheOptions(), cancellationToken);
        }

        Log.Information("Scan with ID {ScanId} has been stamped with new execution ID {ExecutionId}",
            discoveryData.Scan.Id, executionId);
    }

    /// <summary>
    /// Returns true and logs a warning when the event's execution id differs from the scan's
    /// current one, compared with ordinal string equality. A null on exactly one side also counts
    /// as different. With scan id "a1" and event id "b2" the result is true; with both "a1" it is
    /// false. It only reads data and opens a span.
    /// </summary>
    private static bool IsFromPreviousExecution(IServiceScope scope,
        string eventExecutionId,
        string eventName,
        DiscoveryData discoveryData)
    {
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();

        using var tracer = traceService.StartActiveSpan("IsFromPreviousExecution", ActivityKind.Server);

        // only already started scans should validate, new ones would have different kind of validation
        if (discoveryData.Scan.ExecutionId != eventExecutionId)
        {
            Log.Warning(
                "Received a {EventName} event from execution ID: {PreviousExecutionID} that doesn't match the current execution ID {ExecutionId}",
                eventName, eventExecutionId,
                discoveryData.Scan.ExecutionId);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Answers the download-information RPC. It loads the storage by id and its account by
    /// AccountId through cached providers, checks that the storage's protocol is enabled,
    /// serializes both records to JSON, and forwards them to the generate-download-information RPC.
    /// Every failure is returned as an Error result instead of being thrown.
    /// </summary>
    private async Task<ObjectDownloadInformationRpcResponse> DownloadInformationGenerationHandler(
        RequestObjectDownloadInformationRpcEvent @event, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        var readNewStorageProvider = scope.ServiceProvider.GetRequiredService<IReadCachedProvider<NewStorage>>();
        var accountCachedProvider = scope.ServiceProvider.GetRequiredService<IReadCachedProvider<AccountDto>>();

        using var tracer = traceService.StartActiveSpan(
            "DownloadInformationGenerationHandler",
            ActivityKind.Server);

        // The tenant is taken from the RPC event before either cached lookup runs.
        tenantProvider.ConfigureFromEvent(@event);

        try
        {
            var storage = await readNewStorageProvider.GetById(@event.StorageId, cancellationToken);
            if (storage == null)
            {
                Log.Error("Could not retrieve storage with id {StorageId}", @event.StorageId);
                return new ObjectDownloadInformationRpcResponse { Result = RpcResponse.ResultType.Error };
            }

            var account = await accountCachedProvider.GetById(storage.AccountId, cancellationToken);
            if (account == null)
            {
                Log.Error("Could not retrieve storage with id {StorageId}", @event.StorageId);
                return new ObjectDownloadInformationRpcResponse { Result = RpcResponse.ResultType.Error };
            }

            // Maps the infrastructure protocol enum onto the discovery namespace's
            // StorageProtocolType, the alias declared at the top of the file. The enabled check
            // and the forwarded ProtocolType both use the converted value.
            var protocolType =
                EnumParser.Convert<StorageProtocolType, jalridex.mdss.core.infrastructure.StorageProtocolType>(
                    storage.StorageType.ProtocolType);

            if (!protocolType.IsEnabled())
            {
                Log.Error(
                    "Cannot generate download information because the required protocol type is not enabled.");
                return new ObjectDownloadInformationRpcResponse
                    { Result = RpcResponse.ResultType.Error };
            }

            var storageMetadata = JsonParser<NewStorage>.Serialize(storage);
            // This check is stricter than the null checks in the start handlers: an empty or
            // whitespace-only result also counts as a failure.
            if (string.IsNullOrWhiteSpace(storageMetadata))
            {
                Log.Error("Could not serialize storage for {ObjectName} with storage id {StorageId}",
                    @event.ObjectPath, @event.StorageId);
                return new ObjectDownloadInformationRpcResponse
                    { Result = RpcResponse.ResultType.Error };
            }

            var accountMetadata = JsonParser<AccountDto>.Serialize(account);
            if (string.IsNullOrWhiteSpace(accountMetadata))
            {
                Log.Error("Could not serialize account for {ObjectName} with account id {Account}",
                    @event.ObjectPath, storage.AccountId);
                return new ObjectDownloadInformationRpcResponse
                    { Result = RpcResponse.ResultType.Error };
            }

            var response = await _eventBusService.PublishGenerateDownloadObjectInformationRpcEvent(
                new GenerateDownloadObjectInformationRpcEvent
                {
                    ObjectPath = @event.ObjectPath,
                    ObjectSize = @event.ObjectSize,
                    StorageMessage = storageMetadata,
                    AccountMetadata = accountMetadata,
                    ObjectStorageMetadata = @event.ObjectStorageMetadata,
                    ProtocolType = protocolType,
                    RepositoryId = @event.RepositoryId,
                    TenantId = @event.TenantId
                }, cancellationToken);

            // On success only the result and the generated DownloadObjectInformation are returned
            // to the caller.
            if (response.Result == RpcResponse.ResultType.Success)
            {
                return new ObjectDownloadInformationRpcResponse
                {
                    Result = response.Result,
                    DownloadObjectInformation = response.DownloadObjectInformation
                };
            }

            Log.Error("Failed to generate presigned url for storage with id {StorageId}", @event.StorageId);
            // On a non-success result, the downstream result, message and key are passed through,
            // so the caller sees why generation failed.
            return new ObjectDownloadInformationRpcResponse
            {
                Result = response.Result,
                ResponseMessage = response.ResponseMessage,
                ResponseKey = response.ResponseKey
            };
        }
        catch (Exception exception)
        {
            // Anything thrown inside the try, cancellation included, becomes a plain Error result
            // with no message or key.
            Log.Error(exception, "Unable to generate presigned url for storage with id {StorageId}",
                @event.StorageId);
            return new ObjectDownloadInformationRpcResponse { Result = RpcResponse.ResultType.Error };
        }
    }

    /// <summary>
    /// Writes the detailed start log, which throws ArgumentException for an unknown DiscoveryMode.
    /// In StartDiscoveryEventHandler that exception marks the scan Failed. It then records a
    /// Started process status only for StorageDiscoveryInformation on non-ScanJob scans.
    /// </summary>
    private static async Task LogDiscoveryStarted(IServiceScope scope,
        IProcessLogService processLogService, StartDiscoveryEvent startDiscoveryEvent,
        DiscoveryData discoveryData, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();

        using var tracer = traceService.StartActiveSpan("LogDiscoveryStarted", ActivityKind.Server);

        LogDiscoveryInformationDetails(startDiscoveryEvent.DiscoveryInformation, discoveryData.Scan,
            discoveryData.Storage);
        if (startDiscoveryEvent.DiscoveryInformation is StorageDiscoveryInformation && discoveryData.Scan.ScanType is not ScanType.ScanJob)
        {
            await processLogService.LogProcessStatus(discoveryData.Storage, discoveryData.Scan,
                ProcessActionType.Started, cancellationToken);
        }
    }

    /// <summary>
    /// Processes one finished discovery request. The first try only loads the data; if that fails
    /// or returns null, it clears the in-progress folder using the event alone. The second try
    /// drops stale or canceled or failed runs, processes the result, republishes subfolders and
    /// records errors. Its cleanup uses the overload that takes the loaded scan and workflow.
    /// </summary>
    private async Task DiscoveryRequestFinishedEventHandler(
        DiscoveryRequestFinishedEvent discoveryRequestFinishedEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var storageDiscoveryAlgorithm = scope.ServiceProvider.GetRequiredService<IStorageDiscoveryAlgorithm>();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        var discoveryDataProvider = scope.ServiceProvider.GetRequiredService<IDiscoveryDataProvider>();

        using var tracer = traceService.StartActiveSpan("DiscoveryEventHandler",
            ActivityKind.Server);

        tenantProvider.ConfigureFromEvent(discoveryRequestFinishedEvent);
        // Declared outside both try blocks so the second catch can pass the loaded scan and
        // workflow to the cleanup overload.
        DiscoveryData? discoveryData = null;

        try
        {
            discoveryData =
                await discoveryDataProvider.GetDiscoveryData(discoveryRequestFinishedEvent.ScanId,
                    cancellationToken);

            if (discoveryData == null)
            {
                Log.Error(
                    "Unable to get discovery data from discovery finished event for scan with ID {ScanId}",
                    discoveryRequestFinishedEvent.ScanId);
                await storageDiscoveryAlgorithm.RemoveFolderDiscoveryInProgress(discoveryRequestFinishedEvent,
                    cancellationToken);
                return;
            }
        }
        catch (OperationCanceledException e)
        {
            Log.Information(e, "DiscoveryRequestFinishedEventHandler cancelled");
            // Cancellation while loading returns without clearing the in-progress folder, unlike
            // the other two exits of this block.
            return;
        }
        catch (Exception e)
        {
            Log.Error(e, "Unable to get discovery data from discovery finished event for scan with ID {ScanId}",
                discoveryRequestFinishedEvent.ScanId);
            await storageDiscoveryAlgorithm.RemoveFolderDiscoveryInProgress(discoveryRequestFinishedEvent,
                cancellationToken);
            return;
        }

        try
        {
            // A finish event from an earlier execution is dropped without any cache cleanup,
            // because the new run's cache was rebuilt when its id was stamped.
            if (IsFromPreviousExecution(scope, discoveryRequestFinishedEvent.ScanExecutionId,
                    "DiscoveryRequestFinishedEvent", discoveryData))
            {
                return;
            }

            if (discoveryData.Scan.DiscoveryState == DiscoveryState.Canceled ||
                discoveryData.Scan.ScanningState == ScanningState.Canceled)
            {
                Log.Information(CancelledScanLogMessage, discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
                return;
            }

            if (discoveryData.Scan.DiscoveryState == DiscoveryState.Failed ||
                discoveryData.Scan.ScanningState == ScanningState.Failed)
            {
                Log.Information(FailedScanLogMessage, discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
                return;
            }

            // The finished information is handed to the algorithm before subfolders are
            // republished, and the scan update with errors is sent last.
            await storageDiscoveryAlgorithm.ProcessDiscoveryRequestFinishedInformation(
                discoveryRequestFinishedEvent.DiscoveryRequestFinishedInformation, discoveryData.Scan,
                discoveryData.Workflow, cancellationToken);

            if (discoveryRequestFinishedEvent.SubFoldersToBePublished != null)
            {
                foreach (var startDiscoveryEvent in discoveryRequestFinishedEvent.SubFoldersToBePublished)
                {
                    // Subfolders are republished one at a time. If one publish throws, the rest
                    // are skipped and the catch clears the folder's in-progress state.
                    await _eventBusService.RePublishStartDiscoveryEvent(startDiscoveryEvent, cancellationToken);
                }
            }

            // Only the errors list is offered as a change; the update is published only if
            // HasPropertyChanged finds a difference.
            await PublishUpdateScanRpcEventIfChanged(
                discoveryData.Scan,
                discoveryRequestFinishedEvent.TenantId,
                errors: discoveryRequestFinishedEvent.DiscoveryRequestFinishedInformation.Errors,
                cancellationToken: cancellationToken);
        }
        catch (OperationCanceledException e)
        {
            Log.Information(e, "DiscoveryRequestFinishedEventHandler cancelled");
        }
        catch (Exception e)
        {
            Log.Error(e, "Unable to process discovery finished event for scan with ID {ScanId}",
                discoveryRequestFinishedEvent.ScanId);
            await storageDiscoveryAlgorithm.RemoveFolderDiscoveryInProgress(
                discoveryData.Scan, discoveryRequestFinishedEvent.DiscoveryRequestFinishedInformation,
                discoveryData.Workflow, cancellationToken);
        }
    }

    /// <summary>
    /// Hands a finished object to the handler chosen for its ObjectDiscoveryType. The data load
    /// sits outside the try, so a null result returns and a thrown exception escapes, and in both
    /// cases no cache is cleared. Once data is loaded, the finally block always removes the
    /// object's in-progress hash field, whether the object was handled, skipped for a canceled or
    /// failed scan, or threw.
    /// </summary>
    private async Task ObjectDiscoveryFinishedEventHandler(ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var objectDiscoveryFinishedHandlerFactory = scope.ServiceProvider.GetRequiredService<IObjectDiscoveryFinishedHandlerFactory>();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        var discoveryDataProvider = scope.ServiceProvider.GetRequiredService<IDiscoveryDataProvider>();

        using var tracer = traceService.StartActiveSpan("DiscoveryEventHandler",
            ActivityKind.Server);

        tenantProvider.ConfigureFromEvent(objectDiscoveryFinishedEvent);

        var discoveryData =
            await discoveryDataProvider.GetDiscoveryData(objectDiscoveryFinishedEvent.ScanId, cancellationToken);

        if (discoveryData == null)
        {
            Log.Error(
                "Unable to get discovery data from file discovery finished event for scan with ID {ScanId}",
                objectDiscoveryFinishedEvent.ScanId);
            return;
        }

        try
        {
            // skip folder validation which is not required on scan job
            // in case of a scan job, it doesn't interact with DiscoveryState/ScanningState and operates through ScanState
            if (objectDiscoveryFinishedEvent.ObjectDiscoveryType is ObjectDiscoveryType.ScanJobObject)
            {
                await objectDiscoveryFinishedHandlerFactory.Create(objectDiscoveryFinishedEvent.ObjectDiscoveryType)
                    .Handle(discoveryData, objectDiscoveryFinishedEvent, cancellationToken);
            }
            else if (discoveryData.Scan.DiscoveryState == DiscoveryState.Canceled || discoveryData.Scan.ScanningState == ScanningState.Canceled)
            {
                Log.Information(CancelledScanLogMessage, discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
            }
            else if (discoveryData.Scan.DiscoveryState == DiscoveryState.Failed || discoveryData.Scan.ScanningState == ScanningState.Failed)
            {
                Log.Information(FailedScanLogMessage, discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
            }
            else
            {
                await objectDiscoveryFinishedHandlerFactory.Create(objectDiscoveryFinishedEvent.ObjectDiscoveryType)
                    .Handle(discoveryData, objectDiscoveryFinishedEvent, cancellationToken);
            }
        }
        catch (OperationCanceledException e)
        {
            Log.Information(e, "ObjectDiscoveryFinishedEvent Handler cancelled");
        }
        catch (Exception e)
        {
            // The object's path is included so the failing object can be found in the logs.
            Log.Error(e,
                "Unable to process object discovery finished event for scan with ID {ScanId} and object at path {Path}",
                objectDiscoveryFinishedEvent.ScanId,
                objectDiscoveryFinishedEvent.ObjectInformation.Path);
        }
        finally
        {
            // Runs on every path after a successful load, including cancellation, so the object's
            // in-progress field does not stay behind.
            await ClearObjectDiscoveryCache(objectDiscoveryFinishedEvent, discoveryData.Scan, cancellationToken);
        }
    }

    /// <summary>
    /// Hands a failed object to the handler chosen by ObjectDiscoveryFailedType, unless the scan is
    /// canceled or failed. There is no try block here, so exceptions reach the event bus, and the
    /// object's in-progress hash field is not cleared by this handler.
    /// </summary>
    private async Task ObjectDiscoveryFailedEventHandler(ObjectDiscoveryFailedEvent objectDiscoveryFailedEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScope();
        var objectDiscoveryFailedHandlerFactory = scope.ServiceProvider.GetRequiredService<IObjectDiscoveryFailedHandlerFactory>();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();

        using var tracer = traceService.StartActiveSpan("DiscoveryEventHandler",
            ActivityKind.Server);

        // The tenant is configured from this event before the lookup, as in the other handlers.
        scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(objectDiscoveryFailedEvent);
        var discoveryData = await scope.ServiceProvider.GetRequiredService<IDiscoveryDataProvider>()
            .GetDiscoveryData(objectDiscoveryFailedEvent.ScanId, cancellationToken);

        if (discoveryData == null)
        {
            Log.Error(
                "Unable to get discovery data from file discovery failed event for scan with ID {ScanId}",
                objectDiscoveryFailedEvent.ScanId);
            return;
        }

        if (discoveryData.Scan.DiscoveryState == DiscoveryState.Canceled || discoveryData.Scan.ScanningState == ScanningState.Canceled)
        {
            Log.Information(CancelledScanLogMessage, discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
            return;
        }

        if (discoveryData.Scan.DiscoveryState == DiscoveryState.Failed || discoveryData.Scan.ScanningState == ScanningState.Failed)
        {
            Log.Information(FailedScanLogMessage, discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
            return;
        }

        await objectDiscoveryFailedHandlerFactory.Create(objectDiscoveryFailedEvent.ObjectDiscoveryFailedType)
            .Handle(discoveryData, objectDiscoveryFailedEvent, cancellationToken);
    }

    /// <summary>
    /// Applies the final state of a discovery run. The numeric DiscoveryFinishedState is cast to
    /// DiscoveryRequestFinishedState: Stopped sets DiscoveryState.Stopped, and DiscoveryFinished
    /// sets DiscoveryState.Completed, leaving the scanning state alone. Failed or TimedOut set both
    /// states to Failed with a stop-time update. Any other value changes no state, but the running
    /// marker is still removed.
    /// </summary>
    private async Task HandleDiscoveryComplete(DiscoveryCompletedEvent discoveryCompletedEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var eventBusTenantProvider = scope.ServiceProvider.GetRequiredService<IEventBusTenantProvider>();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();

        using var tracer = traceService.StartActiveSpan("DiscoveryEventHandler",
            ActivityKind.Server);

        tenantProvider.ConfigureFromEvent(discoveryCompletedEvent);

        var discoveryData = await scope.ServiceProvider.GetRequiredService<IDiscoveryDataProvider>()
            .GetDiscoveryData(discoveryCompletedEvent.ScanId, cancellationToken);

        if (discoveryData == null)
        {
            Log.Error(
                "Unable to get discovery data from discovery completed event for scan with ID {ScanId}",
                discoveryCompletedEvent.ScanId);
            return;
        }

        // A plain cast; a value outside the enum's members matches none of the branches below.
        var discoveryFinishedState = (DiscoveryRequestFinishedState)discoveryCompletedEvent.DiscoveryFinishedState;

        if (discoveryFinishedState == DiscoveryRequestFinishedState.Stopped)
        {
            await UpdateScanDiscoveryState(discoveryData.Scan, DiscoveryState.Stopped,
                eventBusTenantProvider.TenantId, cancellationToken);
        }

        if (discoveryFinishedState == DiscoveryRequestFinishedState.DiscoveryFinished)
        {
            await UpdateScanDiscoveryState(discoveryData.Scan, DiscoveryState.Completed,
                eventBusTenantProvider.TenantId, cancellationToken);
        }

        if (discoveryFinishedState is DiscoveryRequestFinishedState.Failed
            or DiscoveryRequestFinishedState.TimedOut)
        {
            // For a non-ScanJob scan this publishes a ScanCompletedEvent instead of an update RPC;
            // see SetDiscoveryAndScanState.
            await SetDiscoveryAndScanState(scope, discoveryCompletedEvent.ScanId, DiscoveryState.Failed,
                ScanningState.Failed, true, eventBusTenantProvider.TenantId, cancellationToken: cancellationToken);
        }

        Log.Debug(
            "Discovery completed. Clearing discovery status cache for scan with ID {ScanId} and execution ID {ExecutionId} because scan was stopped.",
            discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
        // need to clean-up the outdated cache
        // and also the last on demand cache as there is a piece of code which just returns the path if found in cache
        await _cacheHashService.RemoveCacheItem($"{discoveryData.Scan.GetDiscoveryScanPattern()}-{discoveryData.Scan.ScanType}",
            cancellationToken);
    }

    /// <summary>
    /// On a stop event, only the scan's discovery hash fields are cleared; this handler changes no
    /// scan state itself.
    /// </summary>
    private async Task ScanStoppedEventHandler(ScanStoppedEvent scanStoppedEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScope();
        scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(scanStoppedEvent);
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();

        using var tracer = traceService.StartActiveSpan("DiscoveryEventHandler",
            ActivityKind.Server);

        var discoveryData = await scope.ServiceProvider.GetRequiredService<IDiscoveryDataProvider>()
            .GetDiscoveryData(scanStoppedEvent.ScanId, cancellationToken);

        if (discoveryData == null)
        {
            Log.Error(
                "Unable to get discovery data from discovery completed event for scan with ID {ScanId}",
                scanStoppedEvent.ScanId);
            return;
        }

        await CleanupCache(scope, discoveryData, cancellationToken);
    }


    /// <summary>
    /// Lists keys matching the scan's discovery pattern and removes each non-blank one as a field
    /// of the pattern's hash. Any exception, including one partway through the loop, is logged and
    /// swallowed, so the cleanup can stop partway without the caller knowing.
    /// </summary>
    private async Task CleanupCache(IServiceScope scope, DiscoveryData discoveryData,
        CancellationToken cancellationToken)
    {
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();

        using var tracer = traceService.StartActiveSpan("CleanupCache", ActivityKind.Server);

        try
        {
            Log.Debug(
                "Clearing discovery cache for scan with ID {ScanId} and execution ID {ExecutionId} because scan was stopped.",
                discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);

            var keys = _cacheHashService.GetKeysByPattern(
                discoveryData.Scan.GetDiscoveryScanPattern() ?? "", cancellationToken);

            // Keys are streamed and removed one at a time rather than collected first.
            await foreach (var key in keys)
            {
                if (!string.IsNullOrWhiteSpace(key))
                {
                    await _cacheHashService.RemoveHashCacheItem(discoveryData.Scan.GetDiscoveryScanPattern(), key,
                        cancellationToken);
                }
            }
        }
        catch (Exception exception)
        {
            Log.Error(exception,
                "An has occurred while cleaning the cache");
        }
    }

    /// <summary>
    /// Forwards a Graph delta request. It loads the account for the event's tenant, sends its
    /// credentials with the subscription, delta link, site and list to the delta-processing RPC,
    /// and returns the result, new delta link and items. The downstream message and key are not
    /// copied over, and there is no try block, so exceptions reach the caller.
    /// </summary>
    private async Task<GraphDeltaChangesRpcResponse> GraphDeltaChangesRpcEventHandler(
        GraphDeltaChangesRpcEvent graphDeltaChangesRpcEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScope();
        var accountCachedProvider = scope.ServiceProvider.GetRequiredService<IReadCachedProvider<AccountDto>>();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();

        tenantProvider.SetTenantId(graphDeltaChangesRpcEvent.TenantId);
        var account = await accountCachedProvider.GetById(graphDeltaChangesRpcEvent.AccountId, cancellationToken);
        // A missing account is reported as the "InvalidCredentials" error, not as a lookup
        // failure.
        if (account == null)
        {
            return new GraphDeltaChangesRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "InvalidCredentials",
                ResponseMessage = "Failed to decrypt account credentials"
            };
        }

        var response = await _eventBusService.PublishProcessDeltaChangesRpcEvent(
            new ProcessDeltaChangesRpcEvent
            {
                SubscriptionId = graphDeltaChangesRpcEvent.SubscriptionId,
                DeltaLink = graphDeltaChangesRpcEvent.DeltaLink,
                AccountCredentials = account.Credentials,
                SiteId = graphDeltaChangesRpcEvent.SiteId,
                ListId = graphDeltaChangesRpcEvent.ListId,
                TenantId = graphDeltaChangesRpcEvent.TenantId
            }, cancellationToken);

        return new GraphDeltaChangesRpcResponse
        {
            Result = response.Result,
            NewDeltaLink = response.NewDeltaLink,
            Items = response.Items
        };
    }

    /// <summary>
    /// Publishes InProgress for both states, then copies those states onto the local DTO so code
    /// later in the same handler sees the scan as running. The callers here never pass executionId,
    /// so this update does not change the execution id.
    /// </summary>
    private async Task SetDiscoveryAndScanStateToRunning(IServiceScope scope, DiscoveryData discoveryData,
        CancellationToken cancellationToken,
        string? executionId = null)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var eventBusTenantService = scope.ServiceProvider.GetRequiredService<IEventBusTenantProvider>();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();

        using var tracer = traceService.StartActiveSpan("SetDiscoveryAndScanStateToRunning", ActivityKind.Server);
        await SetDiscoveryAndScanState(scope, discoveryData.Scan.Id, DiscoveryState.InProgress,
            ScanningState.InProgress, false, eventBusTenantService.TenantId, executionId, cancellationToken);
        discoveryData.Scan.DiscoveryState = DiscoveryState.InProgress;
        discoveryData.Scan.ScanningState = ScanningState.InProgress;
    }

    /// <summary>
    /// Sets the discovery and scanning states of a scan loaded through the cached scan provider.
    /// When shouldUpdateStopTime is true and the scan is not a ScanJob, it only publishes a
    /// ScanCompletedEvent with the scanning state and returns. Otherwise it publishes the update
    /// RPC with both states. For example, marking a regular scan Failed sends
    /// ScanCompletedEvent(Failed), while a ScanJob gets an update with Failed/Failed.
    /// </summary>
    private async Task SetDiscoveryAndScanState(IServiceScope scope, string scanId, DiscoveryState discoveryState,
        ScanningState scanningState, bool shouldUpdateStopTime, string tenantId,
        string? executionId = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var currentScan = await scope.ServiceProvider.GetRequiredService<IReadCachedProvider<ScanDto>>()
            .GetById(scanId, cancellationToken);

        if (shouldUpdateStopTime)
        {
            // A null lookup result also passes this test, because null is "not ScanJob". So a
            // stop-time update is still published for a scan that could not be loaded.
            if (currentScan?.ScanType is not ScanType.ScanJob)
            {
                await _eventBusService.PublishScanCompletedEvent(new ScanCompletedEvent
                {
                    ScanningState = scanningState,
                    ScanId = scanId,
                    TenantId = tenantId
                }, cancellationToken);
                return;
            }
        }

        // Reached only for ScanJob scans or calls without a stop-time update; a missing scan is
        // logged and nothing is sent.
        if (currentScan == null)
        {
            Log.Error("Unable to retrieve scan with ID {ScanId} for state update", scanId);
            return;
        }

        await PublishUpdateScanRpcEventIfChanged(
            currentScan,
            tenantId,
            discoveryState: discoveryState,
            scanningState: scanningState,
            executionId: executionId,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Changes only the discovery state; the scanning state, execution id and errors are left null
    /// and so are not part of the update.
    /// </summary>
    private async Task UpdateScanDiscoveryState(ScanDto currentScan, DiscoveryState discoveryState, string tenantId,
        CancellationToken cancellationToken)
    {
        await PublishUpdateScanRpcEventIfChanged(currentScan, tenantId, discoveryState: discoveryState,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Central gate for scan updates. A null argument means that property is not part of the
    /// update. HasPropertyChanged on the current DTO decides whether anything differs, and an
    /// unchanged update is skipped with a debug log instead of being published.
    /// </summary>
    private async Task PublishUpdateScanRpcEventIfChanged(ScanDto currentScan, string tenantId,
        DiscoveryState? discoveryState = null, ScanningState? scanningState = null,
        string? executionId = null, IList<string>? errors = null,
        CancellationToken cancellationToken = default)
    {
        if (!currentScan.HasPropertyChanged(discoveryState, scanningState, executionId, errors))
        {
            Log.Debug("Skipping UpdateScanRpcEvent for scan {ScanId} as no properties have changed", currentScan.Id);
            return;
        }

        await _eventBusService.PublishUpdateScanRpcEvent(
            CreateUpdateScanEvent(currentScan.Id, tenantId, discoveryState, scanningState, executionId, errors),
            cancellationToken);
    }

    /// <summary>
    /// Wraps the values in an UpdateScanEvent attributed to a fixed "System" user with audit
    /// logging off. Null values are passed through as they are.
    /// </summary>
    private static UpdateScanEvent CreateUpdateScanEvent(string scanId, string tenantId,
        DiscoveryState? discoveryState = null, ScanningState? scanningState = null,
        string? executionId = null, IList<string>? errors = null)
    {
        return new UpdateScanEvent
        {
            Scan = new UpdateScanDto
            {
                ScanId = scanId,
                DiscoveryState = discoveryState,
                ScanningState = scanningState,
                ExecutionId = executionId,
                Errors = errors,
                LogAudit = false
            },
            UserInfo = new UserInfo
            {
                UserId = "System",
                UserName = "System"
            },
            TenantId = tenantId
        };
    }

    /// <summary>
    /// Builds the start log message by joining the storage and scan templates. The arguments must
    /// follow the placeholder order: LoggerName.Engine first for {libraryName}, then the storage
    /// values, the scan values, and finally the partition, directory details or object metadata.
    /// With two storage values and one scan value, the full-discovery message gets four arguments,
    /// and the partition form gets five.
    /// </summary>
    private static void LogDiscoveryInformationDetails(DiscoveryInformation discoveryInformation,
        ScanDto scan, NewStorage storage)
    {
        var storageLogDetails = storage.GetLogInfo();
        var scanLogDetails = scan.GetLogInfo();

        switch (discoveryInformation.DiscoveryMode)
        {
            case DiscoveryMode.FullDiscovery:
            {
                // A null ScanPartition logs a storage-wide start; a set partition logs it as a
                // folder discovery for that partition.
                if (discoveryInformation.ScanPartition == null)
                {
                    Log.Information("({libraryName}) Started discovery for storage " +
                                    storageLogDetails.Template +
                                    " and scan " + scanLogDetails.Template,
                        storageLogDetails.DataObjects.Concat(scanLogDetails.DataObjects).Prepend(LoggerName.Engine)
                            .ToArray());
                    return;
                }

                Log.Information("({libraryName}) Started folder discovery from storage " +
                                storageLogDetails.Template +
                                " and scan " + scanLogDetails.Template + " for partition {folderName}",
                    storageLogDetails.DataObjects.Concat(scanLogDetails.DataObjects).Prepend(LoggerName.Engine)
                        .Append(discoveryInformation.ScanPartition)
                        .ToArray());
                return;
            }

            case DiscoveryMode.OnDemand:
                // The cast assumes OnDemand information is a DirectoryDiscoveryInformation; any
                // other type throws InvalidCastException.
                Log.Information("({libraryName}) Started discovery for storage " + storageLogDetails.Template +
                                " and scan " + scanLogDetails.Template + " on directory (Directory details: {directoryDetails})",
                    storageLogDetails.DataObjects.Concat(scanLogDetails.DataObjects).Prepend(LoggerName.Engine)
                        .Append(((DirectoryDiscoveryInformation)discoveryInformation).DirectoryDetails).ToArray());
                return;
            case DiscoveryMode.OnDemandFile:
                // The cast likewise assumes OnDemandFile information is an
                // ObjectDiscoveryInformation.
                Log.Information("({libraryName}) Started discovery for storage " + storageLogDetails.Template +
                                " and scan " + scanLogDetails.Template + " on file (File details: {objectMetadata})",
                    storageLogDetails.DataObjects.Concat(scanLogDetails.DataObjects).Prepend(LoggerName.Engine)
                        .Append(((ObjectDiscoveryInformation)discoveryInformation).ObjectMetadata).ToArray());
                return;
            default:
                // An unlisted mode throws, which in the start handlers ends in their catch-all and
                // marks the scan Failed.
                throw new ArgumentException("Invalid range for DiscoveryMode");
        }
    }

    /// <summary>
    /// Reconfigures telemetry synchronously for the event's tenant and returns a completed task.
    /// The scope, and the manager resolved from it, are disposed when the method returns.
    /// </summary>
    private Task ReconfigureTelemetryEventHandler(ReconfigureTelemetryEvent request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var mdssTelemetryManager = scope.ServiceProvider.GetRequiredService<IMdssTelemetryManager>();

        tenantProvider.ConfigureFromEvent(request);

        // update the otel instance
        mdssTelemetryManager.Reconfigure(request.TelemetryConfig);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Removes one object's in-progress field from the scan's hash. The field name comes from
    /// GetObjectDiscoveryKey applied to the object's path, so the same path always maps to the same
    /// field.
    /// </summary>
    private async Task ClearObjectDiscoveryCache(ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        ScanDto scan,
        CancellationToken cancellationToken)
    {
        // For a path "/a/b.txt" the field is "HashObject-" plus the MD5 hash of "/a/b.txt"
        // followed by "-MDSS-Cache-Discovery-InProgress".
        var key = GetObjectDiscoveryKey("MDSS-Cache-Discovery-InProgress", objectDiscoveryFinishedEvent.ObjectInformation.Path);

        Log.Debug(
            "Clearing object discovery cache for object at path {ObjectPath} with key {CacheKey} for scan with ID {ScanId} and execution ID {ExecutionId}.",
            objectDiscoveryFinishedEvent.ObjectInformation.Path,
            key, scan.Id, scan.ExecutionId);

        await _cacheHashService.RemoveHashCacheItem(scan.GetDiscoveryScanPattern(), key, cancellationToken);
    }

    /// <summary>
    /// Builds a field name from a fixed prefix, the MD5 hash of the object details, and a suffix.
    /// The format of the hash text is decided by HashingHelper.
    /// </summary>
    private static string GetObjectDiscoveryKey(string suffix, string objectDetails)
    {
        return "HashObject-" + HashingHelper.CreateHash(objectDetails, HashingAlgorithm.MD5) + "-" +
               suffix;
    }
}
