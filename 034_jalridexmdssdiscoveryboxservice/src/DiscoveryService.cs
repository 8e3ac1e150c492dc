/*
 * Serves Box storage requests that arrive on the event bus: discovery runs, scan-stopped notices,
 * connection tests and download-information RPCs. OnStarted subscribes one handler for each of the
 * four. A discovery request is deserialized and checked for the Box protocol, and its storage
 * message is read. Its token is then registered with the cancellation handler under the request
 * and scan IDs, and the run goes either to the storage discovery handler or to a strategy the
 * discovery factory picks by scan type. The finished handler is told the outcome on every path
 * once the scan message is readable, including early rejections. The two RPC handlers answer
 * unusable input with failure responses instead of throwing.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.discovery;
using Serilog;

namespace jalridex.mdss.discovery.box.service;

internal sealed class DiscoveryService : IDiscoveryService
{
    /// <summary>
    /// Used only by OnStarted, to register the handlers below.
    /// </summary>
    private readonly IEventBusServiceWithPresignedUrlSupport _eventBusService;
    /// <summary>
    /// Holds the token sources of running discoveries, keyed by scan ID and request ID. The
    /// discovery handler adds and removes single entries, and the scan-stopped handler removes
    /// every entry for a scan.
    /// </summary>
    private readonly ICancellationEventHandler _cancellationEventHandler;
    private readonly ITestStorageConnectionService _testStorageConnectionService;
    private readonly IDiscoveryRequestFinishedHandler _discoveryRequestFinishedHandler;
    private readonly IDiscoveryFactory _discoveryFactory;
    private readonly IStorageDiscoveryHandler _storageDiscoveryHandler;
    private readonly IDownloadInformationRetriever _downloadInformationRetriever;

    public DiscoveryService(IEventBusServiceWithPresignedUrlSupport eventBusService,
        ICancellationEventHandler cancellationEventHandler, ITestStorageConnectionService testStorageConnectionService,
        IDiscoveryRequestFinishedHandler discoveryRequestFinishedHandler, IDiscoveryFactory discoveryFactory,
        IStorageDiscoveryHandler storageDiscoveryHandler, IDownloadInformationRetriever downloadInformationRetriever)
    {
        // Every dependency is checked here, so a missing one fails when the service is built
        // rather than when the first event arrives.
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _cancellationEventHandler =
            cancellationEventHandler ?? throw new ArgumentNullException(nameof(cancellationEventHandler));
        _testStorageConnectionService = testStorageConnectionService ??
                                        throw new ArgumentNullException(nameof(testStorageConnectionService));
        _discoveryRequestFinishedHandler = discoveryRequestFinishedHandler ??
                                           throw new ArgumentNullException(nameof(discoveryRequestFinishedHandler));
        _discoveryFactory = discoveryFactory ?? throw new ArgumentNullException(nameof(discoveryFactory));
        _storageDiscoveryHandler =
            storageDiscoveryHandler ?? throw new ArgumentNullException(nameof(storageDiscoveryHandler));
        _downloadInformationRetriever =
            downloadInformationRetriever ?? throw new ArgumentNullException(nameof(downloadInformationRetriever));
    }

    /// <summary>
    /// No handler runs until this has been called. The subscriptions are made one after another in
    /// the order shown.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        // Checked once before any subscription, so a token that is already cancelled leaves
        // nothing subscribed.
        cancellationToken.ThrowIfCancellationRequested();
        await _eventBusService
            .SubscribeToRequestDiscoveryEvent(RequestDiscoveryEventHandler, cancellationToken)
            .ConfigureAwait(false);

        await _eventBusService
            .SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken)
            .ConfigureAwait(false);

        await _eventBusService
            .SubscribeToRequestTestStorageConnectionEvent(RequestTestStorageRpcEventHandler, cancellationToken)
            .ConfigureAwait(false);
        // This subscription is the reason the field uses the presigned-URL-capable bus interface.
        await _eventBusService.SubscribeToDownloadObjectInformationRpcEvent(RequestGeneratePresignedUrlRpcEventHandler,
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Reports every request whose scan message can be read to the finished handler exactly once:
    /// early, when validation fails, or in the finally block.
    /// </summary>
    private async Task RequestDiscoveryEventHandler(RequestDiscoveryEvent requestDiscoveryEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // When this is null the handler only logs and returns, because
        // HandleDiscoveryRequestFinished needs a scan message to report against.
        var scanMessage = DeserializerDataHelper.DeserializeMessage<ScanMessage>(requestDiscoveryEvent.ScanMetadata);
        if (scanMessage is null)
        {
            Log.Error("Failed to start Box storage discovery. Scan information cannot be deserialized.");
            return;
        }

        // The tenant from the event is used only when the scan metadata has none, so a tenant set
        // in the scan metadata wins.
        scanMessage.TenantId ??= requestDiscoveryEvent.TenantId;
        var scanId = scanMessage.Id;
        // Preset to the Failed variant of this discovery type's state, plus the folder details.
        // This is what gets reported after a protocol or storage check fails, and also after a
        // DiscoveryException or other exception, since those catch blocks leave it unchanged.
        var discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(
            requestDiscoveryEvent.DiscoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState
                .Failed), requestDiscoveryEvent.DiscoveryInformation.GetFolderDetails());
        // Requests for any other protocol are not dropped; they are reported with the preset
        // failed information.
        if (requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType !=
            StorageProtocolType.BoxSdk)
        {
            Log.Error("Trying to start Box storage discovery for a {storageProtocol} storage type",
                requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType);
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage,
                discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            return;
        }

        // Storage and account metadata are read together, and a null result is reported as failed
        // in the same way as a protocol mismatch.
        var storageMessage =
            BoxStorageMessage.Read(requestDiscoveryEvent.StorageMetadata, requestDiscoveryEvent.AccountMetadata);
        if (storageMessage is null)
        {
            Log.Error("Failed to start Box storage discovery for scan ID {scanId}. Storage information cannot be deserialized.",
                scanId);
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage,
                discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            return;
        }
        
        try
        {
            // Registration happens inside the try, so the finally block removes the entry even if
            // the run throws. The run observes source.Token rather than the incoming token.
            var source = _cancellationEventHandler.RegisterCancellationToken(
                requestDiscoveryEvent.Id, scanId, cancellationToken);
            // StorageDiscoveryInformation goes to the storage handler, which receives only the
            // storage message. Every other type gets a strategy chosen by scan type, and a null
            // ScanType becomes the enum's default value.
            if (requestDiscoveryEvent.DiscoveryInformation is StorageDiscoveryInformation)
            {
                discoveryRequestFinishedInformation = await _storageDiscoveryHandler
                    .HandleStorageDiscoveryInformation(storageMessage, source.Token)
                    .ConfigureAwait(false);
            }
            else
            {
                // Account and workflow metadata are deserialized only on this branch and are
                // passed straight into the strategy.
                discoveryRequestFinishedInformation = await _discoveryFactory
                    .CreateDiscoveryStrategy(scanMessage.ScanType.GetValueOrDefault(), requestDiscoveryEvent.DiscoveryInformation)
                    .StartDiscovery(storageMessage,
                        DeserializerDataHelper.DeserializeMessage<AccountMessage>(requestDiscoveryEvent.AccountMetadata)!,
                        scanMessage, requestDiscoveryEvent.DiscoveryInformation,
                        DeserializerDataHelper.DeserializeMessage<WorkflowMessage>(requestDiscoveryEvent.WorkflowMetadata)!,
                        source.Token)
                    .ConfigureAwait(false);
            }
            // Only successful runs get the folder depth. Cancelled or failed results are reported
            // without it.
            discoveryRequestFinishedInformation.SetFolderDepth(requestDiscoveryEvent.DiscoveryInformation);
        }
        catch (OperationCanceledException)
        {
            // Cancellation replaces the preset result with a bare Cancelled state that has no
            // folder details.
            discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.Cancelled);
        }
        catch (DiscoveryException ex)
        {
            // The storage template is spliced into the message template so that its placeholders
            // are filled from DataObjects. The result keeps the preset Failed state.
            var storageInfo = storageMessage.GetLogInfo();
            Log.Error(ex, $"Storage Directory Discovery has failed. Unable to retrieve objects for storage {storageInfo.Template}", storageInfo.DataObjects);
        }
        catch (Exception ex)
        {
            var storageInfo = storageMessage.GetLogInfo();
            Log.Error(ex,
                $"Storage Directory Discovery for storage {storageInfo.Template} has failed.", storageInfo.DataObjects);
        }
        finally
        {
            // Runs after success, cancellation or failure. It notifies with the outer
            // cancellationToken rather than source.Token, and only then removes the map entry.
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage,
                discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            // Passes false here, where ScanStoppedEventHandler passes true.
            _cancellationEventHandler.RemoveCtFromCancellationMap(scanId, requestDiscoveryEvent.Id, false);
        }
    }

    /// <summary>
    /// Removes every token registered for the scan, across all of its requests. It does this
    /// synchronously, so it returns a completed task.
    /// </summary>
    private Task ScanStoppedEventHandler(ScanStoppedEvent scanStoppedEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _cancellationEventHandler.RemoveAllCtFromCancellationMap(scanStoppedEvent.ScanId, true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// On a protocol mismatch or unreadable storage it returns FailedToTestStorage without calling
    /// the connection service. Only the mismatch is logged.
    /// </summary>
    private async Task<StorageValidationRpcResponse> RequestTestStorageRpcEventHandler(
        RequestTestStorageConnectionRpcEvent requestTestStorageConnectionRpcEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType !=
            StorageProtocolType.BoxSdk)
        {
            Log.Error("Trying to test Box connection for a {storageProtocol} storage type",
                requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType);
            return new StorageValidationRpcResponse {Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage};
        }

        var storageMessage = BoxStorageMessage.Read(requestTestStorageConnectionRpcEvent.StorageMetadata,
            requestTestStorageConnectionRpcEvent.AccountMetadata);
        if (storageMessage is null)
        {
            return new StorageValidationRpcResponse {Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage};
        }

        return await _testStorageConnectionService.TestConnection(storageMessage, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Unreadable storage and DownloadInformationRetrieveException both become an Error response.
    /// Any other exception from the retriever propagates to the caller.
    /// </summary>
    private async Task<GenerateObjectDownloadInformationRpcResponse> RequestGeneratePresignedUrlRpcEventHandler(
        GenerateDownloadObjectInformationRpcEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var storageMessage = BoxStorageMessage.Read(request.StorageMessage, request.AccountMetadata);
        if (storageMessage is null)
        {
            Log.Error("Could not deserialize storage message for {objectPath} in order to generate the download url",
                request.ObjectPath);
            return new GenerateObjectDownloadInformationRpcResponse {Result = RpcResponse.ResultType.Error};
        }

        try
        {
            var downloadInformation =
                await _downloadInformationRetriever.Get(storageMessage,
                    DeserializerDataHelper.DeserializeMessage<AccountMessage>(request.AccountMetadata)!,
                    new BoxObjectDownloadMetadata
                    {
                        ObjectPath = request.ObjectPath, ObjectSize = request.ObjectSize,
                        ObjectStorageMetadata = request.ObjectStorageMetadata
                    }, cancellationToken).ConfigureAwait(false);
            return new GenerateObjectDownloadInformationRpcResponse
            {
                Result = RpcResponse.ResultType.Success, DownloadObjectInformation = downloadInformation
            };
        }
        catch (DownloadInformationRetrieveException ex)
        {
            var storageInfo = storageMessage.GetLogInfo();
            // The doubled braces leave a literal {objectName} placeholder. Prepending ObjectPath
            // makes it fill that placeholder ahead of the storage template's values.
            Log.Error(ex,
                $"Failed to generate download url for {{objectName}} in storage {storageInfo.Template}",
                storageInfo.DataObjects.Prepend(request.ObjectPath).ToArray());
            return new GenerateObjectDownloadInformationRpcResponse {Result = RpcResponse.ResultType.Error};
        }
    }
}
