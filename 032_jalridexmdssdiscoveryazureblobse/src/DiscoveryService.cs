/*
 * Serves event-bus requests for Azure Blob storage: discovery runs, scan stops, connection tests
 * and download information. OnStarted subscribes the four private handlers, so none of them runs
 * before it has completed. Each handler checks its token and, apart from the scan-stop handler,
 * builds an AzureBlobStorageMessage from the event's storage and account metadata before
 * delegating to an injected service. The discovery handler and the scan-stop handler share the
 * cancellation event handler. The discovery handler registers a token per request and removes it
 * when done. The scan-stop handler removes every token of a scan, passing true where the discovery
 * handler passes false.
 */
using Serilog;

using jalridex.mdcs.common;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.azureblob.service;

internal sealed class DiscoveryService : IDiscoveryService
{
    private readonly IEventBusServiceWithPresignedUrlSupport _eventBusService;
    private readonly IDiscoveryFactory _discoveryFactory;
    /// <summary>
    /// Shared between RequestDiscoveryEventHandler, which adds and removes one entry per request,
    /// and ScanStoppedEventHandler, which removes all entries of a scan.
    /// </summary>
    private readonly ICancellationEventHandler _cancellationEventHandler;
    private readonly ITestStorageConnectionService _testStorageConnectionService;
    private readonly IDiscoveryRequestFinishedHandler _discoveryRequestFinishedHandler;
    private readonly IDownloadInformationRetriever _downloadInformationRetriever;

    /// <summary>
    /// Every dependency is required; a null argument throws ArgumentNullException at construction.
    /// </summary>
    public DiscoveryService(IEventBusServiceWithPresignedUrlSupport eventBusService, 
        IDiscoveryFactory discoveryFactory, 
        ICancellationEventHandler cancellationEventHandler,
        ITestStorageConnectionService testStorageConnectionService, 
        IDiscoveryRequestFinishedHandler discoveryRequestFinishedHandler,
        IDownloadInformationRetriever downloadInformationRetriever)
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _discoveryFactory = discoveryFactory ?? throw new ArgumentNullException(nameof(discoveryFactory));
        _cancellationEventHandler = cancellationEventHandler ?? throw new ArgumentNullException(nameof(cancellationEventHandler));
        _testStorageConnectionService = testStorageConnectionService ?? throw new ArgumentNullException(nameof(testStorageConnectionService));
        _discoveryRequestFinishedHandler = discoveryRequestFinishedHandler ?? throw new ArgumentNullException(nameof(discoveryRequestFinishedHandler));
        _downloadInformationRetriever = downloadInformationRetriever ?? throw new ArgumentNullException(nameof(downloadInformationRetriever));
    }

    /// <summary>
    /// The subscriptions are awaited one after another, so if one throws, the later ones are never
    /// registered.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await _eventBusService.SubscribeToRequestDiscoveryEvent(RequestDiscoveryEventHandler, cancellationToken).ConfigureAwait(false);
        await _eventBusService.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken).ConfigureAwait(false);
        await _eventBusService.SubscribeToRequestTestStorageConnectionEvent(RequestTestStorageRpcEventHandler, cancellationToken).ConfigureAwait(false);
        await _eventBusService.SubscribeToDownloadObjectInformationRpcEvent(GeneratePresignedUrlRpcEventHandler, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reports a finished state through the finished handler on every path except one: when the
    /// scan metadata cannot be deserialized, there is no scan message to report with, so it only
    /// logs and returns.
    /// </summary>
    private async Task RequestDiscoveryEventHandler(RequestDiscoveryEvent requestDiscoveryEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanMessage = DeserializerDataHelper.DeserializeMessage<ScanMessage>(requestDiscoveryEvent.ScanMetadata);
        if (scanMessage is null)
        {
            Log.Error("Failed to start Azure Blob storage discovery. Scan information cannot be deserialized.");
            return;
        }

        // Uses the event's tenant only when the deserialized scan message carries none.
        scanMessage.TenantId ??= requestDiscoveryEvent.TenantId;
        var scanId = scanMessage.Id;
        // Defaults to the Failed state with the request's folder details. The early exits below
        // and the two error catches keep this value, so they report failure.
        var discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(requestDiscoveryEvent.DiscoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Failed), requestDiscoveryEvent.DiscoveryInformation.GetFolderDetails());
        if (requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType != StorageProtocolType.AzureBlobSdk)
        {
            Log.Error("Trying to start Azure Blob storage discovery for a {storageProtocol} storage type", requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType);
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            return;
        }

        // Create yields null when the storage or account metadata cannot be turned into a storage
        // message.
        if (AzureBlobStorageMessage.Create(requestDiscoveryEvent.StorageMetadata, requestDiscoveryEvent.AccountMetadata) is not { } storageMessage)
        {
            Log.Error("Failed to start Azure Blob storage discovery for scan ID {scanId}. Storage information cannot be deserialized.", scanId);
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            return;
        }

        try
        {
            // Registered by request id and scan id, so a later scan-stop event can remove it by
            // scan id. The strategy receives this source's token, not the handler's own token.
            var linkedCancellationTokenSource = _cancellationEventHandler.RegisterCancellationToken(requestDiscoveryEvent.Id, scanId, cancellationToken);
            // The strategy is chosen by scan type; a scan message without a ScanType is run as
            // Instant. The account and workflow metadata are deserialized here with the
            // null-forgiving operator.
            discoveryRequestFinishedInformation = await _discoveryFactory.CreateDiscoveryStrategy(scanMessage.ScanType ?? ScanTypeMessage.Instant, requestDiscoveryEvent.DiscoveryInformation).StartDiscovery(storageMessage, JsonParser<AccountMessage>.Deserialize(requestDiscoveryEvent.AccountMetadata)!, scanMessage, requestDiscoveryEvent.DiscoveryInformation, JsonParser<WorkflowMessage>.Deserialize(requestDiscoveryEvent.WorkflowMetadata)!, linkedCancellationTokenSource.Token).ConfigureAwait(false);
            // Folder depth is set only when discovery returns normally.
            discoveryRequestFinishedInformation.SetFolderDepth(requestDiscoveryEvent.DiscoveryInformation);
        }
        catch (OperationCanceledException)
        {
            // Cancellation replaces the Failed default with Cancelled and drops the folder
            // details.
            discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.Cancelled);
        }
        catch (DiscoveryException ex)
        {
            // The Failed default stays in place, so the finally block reports failure after this
            // log.
            var (storageInfoTemplate, storageInfoDataObjects) = storageMessage.GetLogInfo();
            Log.Error(ex, $"Storage Discovery has failed. Unable to retrieve objects for storage {storageInfoTemplate}", storageInfoDataObjects);
        }
        catch (Exception ex)
        {
            var (storageInfoTemplate, storageInfoDataObjects) = storageMessage.GetLogInfo();
            Log.Error(ex, $"Storage Discovery for storage {storageInfoTemplate} has failed.", storageInfoDataObjects);
        }
        finally
        {
            // Runs after success, cancellation and errors alike. It reports with the handler's own
            // token, then drops this request's map entry.
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            _cancellationEventHandler.RemoveCtFromCancellationMap(scanId, requestDiscoveryEvent.Id, false);
        }
    }

    /// <summary>
    /// Returns FailedToTestStorage for a non-Azure protocol or for unparsable metadata; otherwise
    /// it returns whatever the connection test returns, and exceptions from that test propagate to
    /// the caller.
    /// </summary>
    private async Task<StorageValidationRpcResponse> RequestTestStorageRpcEventHandler(RequestTestStorageConnectionRpcEvent requestTestStorageConnectionRpcEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType != StorageProtocolType.AzureBlobSdk)
        {
            Log.Error("Trying to test Azure Blob connection for a {storageProtocol} storage type", requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType);
            return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage };
        }

        if (AzureBlobStorageMessage.Create(requestTestStorageConnectionRpcEvent.StorageMetadata, requestTestStorageConnectionRpcEvent.AccountMetadata) is not { } storageMessage)
        {
            return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage };
        }

        return await _testStorageConnectionService.TestConnection(storageMessage, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Only DownloadInformationRetrieveException becomes a Failure response; any other exception
    /// from the retriever propagates to the caller.
    /// </summary>
    private async Task<GenerateObjectDownloadInformationRpcResponse> GeneratePresignedUrlRpcEventHandler(GenerateDownloadObjectInformationRpcEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var storageMessage = AzureBlobStorageMessage.Create(request.StorageMessage, request.AccountMetadata);
        if (storageMessage is null)
        {
            Log.Error("Could not deserialize storage message for {objectPath} in order to generate the download url", request.ObjectPath);
            return new GenerateObjectDownloadInformationRpcResponse { Result = GenerateObjectDownloadInformationRpcResponse.ResultType.Failure };
        }

        try
        {
            var objectDownloadInformation = await _downloadInformationRetriever.Get(storageMessage, JsonParser<AccountMessage>.Deserialize(request.AccountMetadata)!, new ObjectDownloadMetadata { ObjectPath = request.ObjectPath, ObjectSize = request.ObjectSize }, cancellationToken).ConfigureAwait(false);
            return new GenerateObjectDownloadInformationRpcResponse { Result = GenerateObjectDownloadInformationRpcResponse.ResultType.Success, DownloadObjectInformation = objectDownloadInformation};
        }
        catch (DownloadInformationRetrieveException ex)
        {
            var (storageInfoTemplate, storageInfoDataObjects) = storageMessage.GetLogInfo();
            // The doubled braces leave {objectName} as a literal placeholder, and the object path
            // is prepended because that placeholder comes before the storage ones in the template.
            Log.Error(ex, $"Failed to generate download url for {{objectName}} in storage {storageInfoTemplate}", storageInfoDataObjects.Prepend(request.ObjectPath).ToArray());
            return new GenerateObjectDownloadInformationRpcResponse { Result = GenerateObjectDownloadInformationRpcResponse.ResultType.Failure };
        }
    }

    /// <summary>
    /// Does no asynchronous work and returns an already completed task.
    /// </summary>
    private Task ScanStoppedEventHandler(ScanStoppedEvent scanStoppedEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        _cancellationEventHandler.RemoveAllCtFromCancellationMap(scanStoppedEvent.ScanId, true);
        return Task.CompletedTask;
    }
}
