/*
 * Hosts the Amazon SDK discovery worker's message handlers: OnStarted subscribes four callbacks on
 * the event bus, and each callback checks its payload before delegating. A discovery request runs
 * through a strategy from the factory, using a cancellation token registered for that request and
 * its scan. Scan-stopped events clear every token of a scan through the same cancellation handler.
 * Connection tests and download-link requests are RPCs that return a result object instead of
 * throwing when the storage payload cannot be parsed.
 */
using Amazon.S3.Model;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class DiscoveryService : IDiscoveryService
{
    /// <summary>
    /// Typed as the presigned-URL variant because OnStarted subscribes to the download-information
    /// RPC through it.
    /// </summary>
    private readonly IEventBusServiceWithPresignedUrlSupport _eventBusService;
    private readonly IDiscoveryFactory _discoveryFactory;
    private readonly ICancellationEventHandler _cancellationEventHandler;
    private readonly ITestStorageConnectionService _testStorageConnectionService;
    private readonly IDiscoveryRequestFinishedHandler _discoveryRequestFinishedHandler;
    private readonly IDownloadInformationRetriever _downloadInformationRetriever;

    public DiscoveryService(IEventBusServiceWithPresignedUrlSupport eventBusService, IDiscoveryFactory discoveryFactory, ICancellationEventHandler cancellationEventHandler, 
        ITestStorageConnectionService testStorageConnectionService, IDiscoveryRequestFinishedHandler discoveryRequestFinishedHandler, 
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
    /// Subscriptions are made one after another, so a failure in one leaves the later ones
    /// unregistered.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await _eventBusService.SubscribeToRequestDiscoveryEvent(RequestDiscoveryEventHandler, cancellationToken).ConfigureAwait(false);

        await _eventBusService.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken).ConfigureAwait(false);

        await _eventBusService.SubscribeToRequestTestStorageConnectionEvent(RequestTestStorageRpcEventHandler, cancellationToken).ConfigureAwait(false);

        await _eventBusService.SubscribeToDownloadObjectInformationRpcEvent(GeneratePresignedUrlRpcEventHandler, cancellationToken).ConfigureAwait(false);
    }

    private async Task RequestDiscoveryEventHandler(RequestDiscoveryEvent requestDiscoveryEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The scan must parse first because every later exit, including the failure reports, needs
        // it to address the finished event; without it the request is only logged and nothing is
        // published.
        var scanMessage = DeserializerDataHelper.DeserializeMessage<ScanMessage>(requestDiscoveryEvent.ScanMetadata);
        if (scanMessage is null)
        {
            Serilog.Log.Error("Failed to start Amazon SDK storage discovery. Scan information cannot be deserialized.");
            return;
        }

        // The event's tenant is used only when the scan carries none, because the finished and
        // subfolder events read TenantId with a null-forgiving operator.
        scanMessage.TenantId ??= requestDiscoveryEvent.TenantId;
        var scanId = scanMessage.Id;
        // Built up front with the Failed basic state and the request's folder details. It is what
        // gets published on every early exit and whenever the strategy throws something other than
        // a cancellation, since only a successful run or OperationCanceledException replaces it.
        var discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(
            requestDiscoveryEvent.DiscoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Failed),
            requestDiscoveryEvent.DiscoveryInformation.GetFolderDetails());

        // A request for another protocol is not discovered here, but a finished event is still
        // published for it.
        if (requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType is not StorageProtocolType.AwsSdk)
        {
            Serilog.Log.Error("Trying to start Amazon SDK storage discovery for a {storageProtocol} storage type",
                requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType);
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            return;
        }

        // Parsing needs both the storage and the account metadata; a null result gets the same
        // failed report as a protocol mismatch.
        var storageMessage = AmazonSdkStorageMessage.Create(requestDiscoveryEvent.StorageMetadata, requestDiscoveryEvent.AccountMetadata);
        if (storageMessage is null)
        {
            Serilog.Log.Error("Failed to start Amazon SDK storage discovery for scan ID {scanId}. Storage information cannot be deserialized.", scanId);
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            return;
        }

        try
        {
            // The returned source, registered under request id and scan id, supplies the token the
            // strategy runs with, so scan-level cleanup can find it.
            var cts = _cancellationEventHandler.RegisterCancellationToken(requestDiscoveryEvent.Id, scanId, cancellationToken);

            // A missing scan type falls back to Instant when the factory picks the strategy;
            // account and workflow metadata are parsed inline with null-forgiving operators.
            discoveryRequestFinishedInformation = await _discoveryFactory.CreateDiscoveryStrategy(scanMessage.ScanType ?? ScanTypeMessage.Instant, requestDiscoveryEvent.DiscoveryInformation)
                .StartDiscovery(storageMessage, JsonParser<AccountMessage>.Deserialize(requestDiscoveryEvent.AccountMetadata)!, scanMessage, requestDiscoveryEvent.DiscoveryInformation, JsonParser<WorkflowMessage>.Deserialize(requestDiscoveryEvent.WorkflowMetadata)!, cts.Token).ConfigureAwait(false);
            // The result gets the request's folder depth, to which the finished handler adds one
            // for each subfolder event.
            discoveryRequestFinishedInformation.SetFolderDepth(requestDiscoveryEvent.DiscoveryInformation);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported as Cancelled, built from that state alone, instead of the
            // prebuilt failed information.
            discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.Cancelled);
        }
        catch (DiscoveryException ex)
        {
            // Discovery errors keep the prebuilt failed information and are only logged. The
            // storage's own template and values are appended so storage details appear as
            // structured log properties.
            var templateLog = storageMessage.GetLogInfo();
            Serilog.Log.Error(ex, "Storage Discovery has failed. Unable to retrieve objects for storage " + templateLog.Template, templateLog.DataObjects);
        }
        catch (Exception ex)
        {
            var templateLog = storageMessage.GetLogInfo();
            Serilog.Log.Error(ex, "Storage Discovery for storage " + templateLog.Template + " has failed.", templateLog.DataObjects);
        }
        finally
        {
            // Runs on every outcome once the storage payload has parsed: the finished report is
            // published, then the request's token is removed from the map. The false flag
            // contrasts with the true passed when a whole scan stops.
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);
            _cancellationEventHandler.RemoveCtFromCancellationMap(scanId, requestDiscoveryEvent.Id, false);
        }
    }

    private Task ScanStoppedEventHandler(ScanStoppedEvent scanStoppedEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The stop event carries no request id, so every token registered for the scan id is
        // removed, with true where per-request cleanup passes false.
        _cancellationEventHandler.RemoveAllCtFromCancellationMap(scanStoppedEvent.ScanId, true);

        return Task.CompletedTask;
    }

    private async Task<StorageValidationRpcResponse> RequestTestStorageRpcEventHandler(RequestTestStorageConnectionRpcEvent requestTestStorageConnectionRpcEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A protocol mismatch and an unparsable storage payload both return FailedToTestStorage
        // rather than throwing; only the mismatch is logged.
        if (requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType is not StorageProtocolType.AwsSdk)
        {
            Serilog.Log.Error("Trying to test Amazon SDK connection for a {storageProtocol} storage type",
                requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType);
            return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage };
        }

        var storageMessage = AmazonSdkStorageMessage.Create(requestTestStorageConnectionRpcEvent.StorageMetadata, requestTestStorageConnectionRpcEvent.AccountMetadata);
        if (storageMessage is null)
        {
            return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage };
        }

        return await _testStorageConnectionService.TestConnection(storageMessage, cancellationToken).ConfigureAwait(false);
    }

    private async Task<GenerateObjectDownloadInformationRpcResponse> GeneratePresignedUrlRpcEventHandler(
        GenerateDownloadObjectInformationRpcEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Download information needs the bucket and credentials from the storage payload; if it
        // cannot be parsed, an Error result is returned.
        var storageMessage = AmazonSdkStorageMessage.Create(request.StorageMessage, request.AccountMetadata);
        if (storageMessage is null)
        {
            Serilog.Log.Error("Could not deserialize storage message for {objectPath} in order to generate the download url", request.ObjectPath);
            return await Task.FromResult(new GenerateObjectDownloadInformationRpcResponse { Result = RpcResponse.ResultType.Error }).ConfigureAwait(false);
        }

        try
        {
            // Only DownloadInformationRetrieveException is caught. The retriever wraps all its own
            // failures in that type, so cast and cancellation errors inside it also come back as
            // Error. An exception from parsing the account metadata happens before the retriever
            // and is not caught here.
            var downloadInformation = await _downloadInformationRetriever.Get(storageMessage, JsonParser<AccountMessage>.Deserialize(request.AccountMetadata)!, new ObjectDownloadMetadata { ObjectPath = request.ObjectPath, ObjectSize = request.ObjectSize }, cancellationToken).ConfigureAwait(false);
            return await Task.FromResult(new GenerateObjectDownloadInformationRpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                DownloadObjectInformation = downloadInformation
            }).ConfigureAwait(false);
        }
        catch (DownloadInformationRetrieveException ex)
        {
            var templateLog = storageMessage.GetLogInfo();
            // The object path is prepended so it fills {objectName}, the first placeholder, ahead
            // of the placeholders from the storage's template.
            Serilog.Log.Error(ex, "Failed to generate download url for {objectName} in storage " + templateLog.Template, templateLog.DataObjects.Prepend(request.ObjectPath).ToArray());
            return await Task.FromResult(new GenerateObjectDownloadInformationRpcResponse { Result = RpcResponse.ResultType.Error }).ConfigureAwait(false);
        }
    }
}
