/*
 * Runs the SMB side of storage discovery by wiring four event-bus handlers and routing each
 * request to collaborators. OnStarted must be called first; it subscribes the discovery request,
 * scan-stopped, storage-test RPC and object-download RPC handlers. A discovery request is checked,
 * registered for cancellation and run through a strategy chosen by scan type. Once the scan data
 * has been read, the request is reported through the finished handler on every path, and that
 * handler publishes the result and queues subfolders. The shared cancellation handler links the
 * scan-stopped path to running discoveries through the tokens registered per request and scan.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.discovery.smb.service;
using jalridex.mdss.discovery;

internal sealed class DiscoveryService : IDiscoveryService
{
    private readonly IEventBusServiceWithPresignedUrlSupport _eventBusService;
    private readonly ITestStorageConnectionService _testStorageConnectionService;
    private readonly IDiscoveryRequestFinishedHandler _discoveryRequestFinishedHandler;
    private readonly ICancellationEventHandler _cancellationEventHandler;
    private readonly IDiscoveryFactory _discoveryFactory;
    private readonly IDownloadInformationRetriever _downloadInformationRetriever;

    public DiscoveryService(
        IEventBusServiceWithPresignedUrlSupport eventBusService,
        ITestStorageConnectionService testStorageConnectionService,
        IDiscoveryRequestFinishedHandler discoveryRequestFinishedHandler,
        ICancellationEventHandler cancellationEventHandler,
        IDiscoveryFactory discoveryFactory,
        IDownloadInformationRetriever downloadInformationRetriever)
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _testStorageConnectionService = testStorageConnectionService ?? throw new ArgumentNullException(nameof(testStorageConnectionService));
        _discoveryRequestFinishedHandler = discoveryRequestFinishedHandler ?? throw new ArgumentNullException(nameof(discoveryRequestFinishedHandler));
        _cancellationEventHandler = cancellationEventHandler ?? throw new ArgumentNullException(nameof(cancellationEventHandler));
        _discoveryFactory = discoveryFactory ?? throw new ArgumentNullException(nameof(discoveryFactory));
        _downloadInformationRetriever = downloadInformationRetriever ?? throw new ArgumentNullException(nameof(downloadInformationRetriever));
    }

    /// <summary>
    /// The subscriptions are awaited one after another in this order, so a failure or cancellation
    /// leaves the remaining handlers unregistered.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await _eventBusService.SubscribeToRequestDiscoveryEvent(RequestDiscoveryEventHandler, cancellationToken).ConfigureAwait(false);
        await _eventBusService.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken).ConfigureAwait(false);
        await _eventBusService.SubscribeToRequestTestStorageConnectionEvent(RequestTestStorageRpcEventHandler, cancellationToken).ConfigureAwait(false);
        await _eventBusService.SubscribeToDownloadObjectInformationRpcEvent(RequestObjectDownloadRpcHandler, cancellationToken).ConfigureAwait(false);
    }

    private async Task RequestDiscoveryEventHandler(RequestDiscoveryEvent requestDiscoveryEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Without scan data there is no scan ID or tenant to report against, so this case only
        // logs and sends no finished event.
        var scanMessage = DeserializerDataHelper.DeserializeMessage<ScanMessage>(requestDiscoveryEvent.ScanMetadata);
        if (scanMessage == null)
        {
            Log.Error("Failed to start SMB storage discovery. Scan information cannot be deserialized.");
            return;
        }

        // The tenant in the scan metadata wins; the event's tenant fills in only when the metadata
        // has none.
        scanMessage.TenantId ??= requestDiscoveryEvent.TenantId;
        var scanId = scanMessage.Id;
        // The default result is the failed state with the incoming folder details, kept when
        // discovery throws or the request is rejected below.
        var discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(requestDiscoveryEvent.DiscoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Failed), requestDiscoveryEvent.DiscoveryInformation.GetFolderDetails());

        // A request for another protocol is reported as finished with the failed default result
        // and goes no further.
        if (requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType != StorageProtocolType.Smb)
        {
            Log.Error("Trying to start SMB storage discovery for a {storageProtocol} storage type", requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType);
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            return;
        }

        // Storage and account metadata are read together; a null result ends the request with the
        // failed default result, the same way as the protocol check.
        var storageMessage = SmbStorageMessage.Read(requestDiscoveryEvent.StorageMetadata, requestDiscoveryEvent.AccountMetadata);
        if (storageMessage == null)
        {
            Log.Error("Failed to start SMB storage discovery for scan ID {scanId}. Storage information cannot be deserialized.", scanId);
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            return;
        }

        try
        {
            // The returned source is registered under the request ID and scan ID, so the
            // scan-stopped path can reach this discovery; the entry is removed again in the
            // finally block.
            var cancellationTokenSource = _cancellationEventHandler.RegisterCancellationToken(requestDiscoveryEvent.Id, scanId, cancellationToken);
            // The strategy depends on the scan type, and the enum's default value is used when
            // none is set. Account and workflow metadata are deserialized inline and passed with
            // the null-forgiving operator, and the registered token replaces the handler's token
            // for the discovery itself.
            discoveryRequestFinishedInformation = await _discoveryFactory.CreateDiscoveryStrategy(scanMessage.ScanType.GetValueOrDefault(), requestDiscoveryEvent.DiscoveryInformation)
                .StartDiscovery(storageMessage, DeserializerDataHelper.DeserializeMessage<AccountMessage>(requestDiscoveryEvent.AccountMetadata)!, scanMessage,
                    requestDiscoveryEvent.DiscoveryInformation, DeserializerDataHelper.DeserializeMessage<WorkflowMessage>(requestDiscoveryEvent.WorkflowMetadata)!, cancellationTokenSource.Token)
                .ConfigureAwait(false);
            // The result takes its folder depth from the request's discovery information before it
            // is reported; the finished handler adds one to this depth for each subfolder it
            // queues.
            discoveryRequestFinishedInformation.SetFolderDepth(requestDiscoveryEvent.DiscoveryInformation);
        }
        catch (OperationCanceledException)
        {
            // Cancellation reports a cancelled state with no subfolders, so a stopped scan queues no
            // further folders.
            discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.Cancelled);
        }
        catch (DiscoveryException e)
        {
            // The storage log info supplies a template fragment spliced into the message and the
            // values for its placeholders.
            var logInformation = storageMessage.GetLogInfo();
            Log.Error(e, $"Storage Discovery has failed. Unable to retrieve objects for storage {logInformation.Template}", logInformation.DataObjects);
        }
        catch (Exception e)
        {
            var logInformation = storageMessage.GetLogInfo();
            Log.Error(e, $"Storage Discovery for storage {logInformation.Template} has failed.", logInformation.DataObjects);
        }
        finally
        {
            // Reporting and token removal run on every outcome, including cancellation, and the
            // finish is published with the handler's original token rather than the registered
            // one.
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            // Only the entry for this one request is removed, with false, while the scan-stopped
            // path removes every entry of the scan with true.
            _cancellationEventHandler.RemoveCtFromCancellationMap(scanId, requestDiscoveryEvent.Id, false);
        }
    }

    private Task ScanStoppedEventHandler(ScanStoppedEvent scanStoppedEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Every entry registered for the stopped scan's ID is handled in one call with true; this
        // is the only path from a scan-stopped event to the tokens of that scan's running
        // discoveries.
        _cancellationEventHandler.RemoveAllCtFromCancellationMap(scanStoppedEvent.ScanId, true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Replies FailedToTestStorage for non-SMB or unreadable storage data rather than throwing, so the RPC
    /// caller always gets a response.
    /// </summary>
    private async Task<StorageValidationRpcResponse> RequestTestStorageRpcEventHandler(RequestTestStorageConnectionRpcEvent requestTestStorageConnectionRpcEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType != StorageProtocolType.Smb)
        {
            Log.Error("Trying to test SMB connection for a {storageProtocol} storage type", requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType);
            return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage };
        }

        var storageMessage = SmbStorageMessage.Read(requestTestStorageConnectionRpcEvent.StorageMetadata, requestTestStorageConnectionRpcEvent.AccountMetadata);
        if (storageMessage == null)
        {
            return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage };
        }

        // Only a readable SMB storage message reaches the connection test, and its response is
        // passed back unchanged.
        return await _testStorageConnectionService.TestConnection(storageMessage, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Only DownloadInformationRetrieveException becomes an Error reply; any other exception
    /// propagates to the bus.
    /// </summary>
    private async Task<GenerateObjectDownloadInformationRpcResponse> RequestObjectDownloadRpcHandler(GenerateDownloadObjectInformationRpcEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var storageMessage = SmbStorageMessage.Read(request.StorageMessage, request.AccountMetadata);
        if (storageMessage == null)
        {
            Log.Error("Could not deserialize storage message for {objectPath} in order to generate the download url", request.ObjectPath);
            return new GenerateObjectDownloadInformationRpcResponse { Result = RpcResponse.ResultType.Error };
        }

        try
        {
            // The account metadata is deserialized separately from the storage message and passed
            // with the null-forgiving operator; path and size come straight from the request.
            var grpcDownloadObjectInformation = await _downloadInformationRetriever.Get(storageMessage, DeserializerDataHelper.DeserializeMessage<AccountMessage>(request.AccountMetadata)!,
                new ObjectDownloadMetadata { ObjectPath = request.ObjectPath, ObjectSize = request.ObjectSize }, cancellationToken).ConfigureAwait(false);
            return new GenerateObjectDownloadInformationRpcResponse { Result = RpcResponse.ResultType.Success, DownloadObjectInformation = grpcDownloadObjectInformation };
        }
        catch (DownloadInformationRetrieveException e)
        {
            var logInformation = storageMessage.GetLogInfo();
            // The doubled braces leave a literal objectName placeholder in the interpolated
            // message; the path is prepended so it fills that placeholder ahead of the storage log
            // values.
            Log.Error(e, $"Failed to generate download url for {{objectName}} in storage {logInformation.Template}", logInformation.DataObjects.Prepend(request.ObjectPath).ToArray());
            return new GenerateObjectDownloadInformationRpcResponse { Result = RpcResponse.ResultType.Error };
        }
    }
}
