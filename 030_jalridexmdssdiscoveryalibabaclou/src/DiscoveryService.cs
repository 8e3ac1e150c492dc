/*
 * Connects the Alibaba Cloud discovery worker to the event bus. OnStarted subscribes handlers for
 * discovery requests, scan stops, storage connection tests and download URL requests. A discovery
 * request is deserialized and checked, then given a cancellation source registered under its event
 * and scan IDs. It is run through a strategy chosen by scan type, and once the scan message is
 * read, every exit reports the request as finished. A scan stop clears every source registered for
 * that scan. The two RPC handlers answer bad input with failure responses rather than exceptions.
 */
using jalridex.mdss.discovery;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;
using ScanStoppedEvent = jalridex.mdss.eventbus.common.ScanStoppedEvent;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class DiscoveryService : IDiscoveryService
{
    private readonly IEventBusServiceWithPresignedUrlSupport _eventBusService;
    private readonly ICancellationEventHandler _cancellationEventHandler;
    private readonly IDiscoveryFactory _discoveryFactory;
    private readonly ITestStorageConnectionService _testStorageConnectionService;
    private readonly IDiscoveryRequestFinishedHandler _discoveryRequestFinishedHandler;
    /// <summary>
    /// Used only by the download URL RPC handler.
    /// </summary>
    private readonly IDownloadInformationRetriever _downloadInformationRetriever;

    public DiscoveryService(IEventBusServiceWithPresignedUrlSupport eventBusService,
        ICancellationEventHandler cancellationEventHandler,
        IDiscoveryFactory discoveryFactory,
        ITestStorageConnectionService testStorageConnectionService,
        IDiscoveryRequestFinishedHandler discoveryRequestFinishedHandler,
        IDownloadInformationRetriever downloadInformationRetriever)
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _cancellationEventHandler = cancellationEventHandler ?? throw new ArgumentNullException(nameof(cancellationEventHandler));
        _discoveryFactory = discoveryFactory ?? throw new ArgumentNullException(nameof(discoveryFactory));
        _testStorageConnectionService = testStorageConnectionService ?? throw new ArgumentNullException(nameof(testStorageConnectionService));
        _discoveryRequestFinishedHandler =
            discoveryRequestFinishedHandler ?? throw new ArgumentNullException(nameof(discoveryRequestFinishedHandler));
        _downloadInformationRetriever = downloadInformationRetriever ?? throw new ArgumentNullException(nameof(downloadInformationRetriever));
    }

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The subscriptions are made one after another, so if one throws, the later ones are never
        // made.
        await _eventBusService.SubscribeToRequestDiscoveryEvent(RequestDiscoveryEventHandler, cancellationToken).ConfigureAwait(false);
        await _eventBusService.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken).ConfigureAwait(false);
        await _eventBusService
            .SubscribeToRequestTestStorageConnectionEvent(RequestTestStorageRpcEventHandler, cancellationToken)
            .ConfigureAwait(false);
        await _eventBusService
            .SubscribeToDownloadObjectInformationRpcEvent(GeneratePresignedUrlRpcEventHandler, cancellationToken)
            .ConfigureAwait(false);
    }

    private async Task RequestDiscoveryEventHandler(RequestDiscoveryEvent requestDiscoveryEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanMessage = DeserializerDataHelper.DeserializeMessage<ScanMessage>(requestDiscoveryEvent.ScanMetadata);
        // Without a scan message there is nothing to address a finished event to, so the request
        // is only logged and dropped.
        if (scanMessage is null)
        {
            Log.Error("Failed to start Alibaba Cloud storage discovery. Scan information cannot be deserialized.");
            return;
        }

        var scanId = scanMessage.Id;
        // Starts as the fallback report: the discovery information's finished state, with Failed
        // supplied as the basic state, plus its folder details. Every early exit below, and any
        // exception that does not replace it, publishes this value.
        var discoveryRequestFinishedInformation =
            new DiscoveryRequestFinishedInformation(
                requestDiscoveryEvent.DiscoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Failed),
                requestDiscoveryEvent.DiscoveryInformation.GetFolderDetails());
        // A request for another protocol is still reported as finished with the fallback state
        // instead of being dropped.
        if (requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType != StorageProtocolType.AlibabaCloudSdk)
        {
            Log.Error(
                "Trying to start Alibaba Cloud storage discovery for a {storageProtocol} storage type",
                requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType);
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken)
                .ConfigureAwait(false);

            return;
        }

        // If the storage JSON does not deserialize, the ?. skips WithAccount, the result is null
        // and the fallback report is published.
        var storageMessage = DeserializerDataHelper.DeserializeMessage<AlibabaCloudStorageMessage>(requestDiscoveryEvent.StorageMetadata)?.WithAccount(requestDiscoveryEvent.AccountMetadata);
        if (storageMessage is null)
        {
            Log.Error(
                "Failed to start Alibaba Cloud storage discovery for scan ID {scanId}. Storage information cannot be deserialized.",
                scanId);
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken)
                .ConfigureAwait(false);

            return;
        }

        try
        {
            // The source is keyed by this request's event ID and its scan ID, which lets
            // ScanStoppedEventHandler clear it by scan. Its token, not the handler's token, is the
            // one the strategy receives.
            var registeredCancellationTokenSource = _cancellationEventHandler.RegisterCancellationToken(requestDiscoveryEvent.Id,
                scanId,
                cancellationToken);
            // GetValueOrDefault turns a missing ScanType into the enum's default value. The
            // account and workflow metadata are parsed here and passed on with the storage and
            // scan messages.
            discoveryRequestFinishedInformation = await _discoveryFactory
                .CreateDiscoveryStrategy(scanMessage.ScanType.GetValueOrDefault(), requestDiscoveryEvent.DiscoveryInformation)
                .StartDiscovery(storageMessage, JsonParser<AccountMessage>.Deserialize(requestDiscoveryEvent.AccountMetadata), scanMessage,
                    requestDiscoveryEvent.DiscoveryInformation, JsonParser<WorkflowMessage>.Deserialize(requestDiscoveryEvent.WorkflowMetadata),
                    registeredCancellationTokenSource.Token)
                .ConfigureAwait(false);
            // SetFolderDepth touches only a report returned by a strategy, never the fallback or
            // cancelled one.
            discoveryRequestFinishedInformation.SetFolderDepth(requestDiscoveryEvent.DiscoveryInformation);
        }
        catch (OperationCanceledException)
        {
            // The report is replaced by one built from the Cancelled state alone. If the handler's
            // own token was cancelled, the finally call below throws at its first check, so no
            // report is published and the source is not removed.
            discoveryRequestFinishedInformation =
                new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.Cancelled);
        }
        catch (DiscoveryException discoveryException)
        {
            // Only a DiscoveryException wrapping an AggregateException is logged, once per
            // flattened inner exception; any other DiscoveryException is caught without a log
            // entry. Either way the fallback report stays, and the return still runs the finally
            // block.
            if (discoveryException.InnerException is AggregateException aggregateException)
            {
                foreach (var ex in aggregateException.Flatten().InnerExceptions)
                {
                    // GetLogInfo gives a template fragment and its matching arguments. The
                    // fragment is appended to the fixed text so the storage fields remain Serilog
                    // placeholders bound to DataObjects.
                    var templateLog = storageMessage.GetLogInfo();
                    Log.Error(ex,
                                "Storage Discovery has failed. Unable to retrieve objects for storage " + templateLog.Template,
                                templateLog.DataObjects);
                }

                return;
            }
        }
        catch (Exception exception)
        {
            var templateLog = storageMessage.GetLogInfo();
            Log.Error(exception,
                "Storage Discovery for storage " + templateLog.Template + " has failed.",
                templateLog.DataObjects);
        }
        finally
        {
            // Runs after every path through the try, including the return inside the catch. It
            // publishes the final report first and only then removes this request's source. The
            // false flag here differs from the true passed when a scan stops.
            await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken)
                .ConfigureAwait(false);
            _cancellationEventHandler.RemoveCtFromCancellationMap(scanId, requestDiscoveryEvent.Id, false);
        }
    }

    /// <summary>
    /// The removal is synchronous, so a completed task is returned.
    /// </summary>
    private Task ScanStoppedEventHandler(ScanStoppedEvent scanStoppedEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _cancellationEventHandler.RemoveAllCtFromCancellationMap(scanStoppedEvent.ScanId, true);
        return Task.CompletedTask;
    }

    private async Task<StorageValidationRpcResponse> RequestTestStorageRpcEventHandler(RequestTestStorageConnectionRpcEvent requestTestStorageConnectionRpcEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A connection test for another protocol is answered with FailedToTestStorage instead of
        // an exception.
        if (requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType != StorageProtocolType.AlibabaCloudSdk)
        {
            Log.Error("Trying to test Alibaba Cloud connection for a {storageProtocol} storage type",
                requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType);
            return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage };
        }

        var alibabaStorage = DeserializerDataHelper.DeserializeMessage<AlibabaCloudStorageMessage>(requestTestStorageConnectionRpcEvent.StorageMetadata)?.WithAccount(requestTestStorageConnectionRpcEvent.AccountMetadata);
        // Storage JSON that fails to deserialize gets the same failure result, without a log
        // entry.
        if (alibabaStorage is null)
        {
            return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage };
        }

        return await _testStorageConnectionService.TestConnection(alibabaStorage, cancellationToken).ConfigureAwait(false);
    }
    
    private async Task<GenerateObjectDownloadInformationRpcResponse> GeneratePresignedUrlRpcEventHandler(GenerateDownloadObjectInformationRpcEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Parsed with JsonParser rather than DeserializerDataHelper. A null result ends in a
        // Failed response.
        var storageMessage = JsonParser<AlibabaCloudStorageMessage>.Deserialize(request.StorageMessage)?.WithAccount(request.AccountMetadata);
        if (storageMessage is null)
        {
            Log.Error("Could not deserialize storage message for {objectPath} in order to generate the download url",
                request.ObjectPath);
            return new GenerateObjectDownloadInformationRpcResponse
            {
                Result = RpcResponse.ResultType.Failed
            };
        }

        try
        {
            // DownloadInformationRetriever wraps every failure after its own cancellation check in
            // DownloadInformationRetrieveException, which is why that is the only type caught
            // here.
            var downloadObjectInformation = await _downloadInformationRetriever.Get(storageMessage, JsonParser<AccountMessage>.Deserialize(request.AccountMetadata),
                new ObjectDownloadMetadata { ObjectPath = request.ObjectPath, ObjectSize = request.ObjectSize }, cancellationToken).ConfigureAwait(false);
            return new GenerateObjectDownloadInformationRpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                DownloadObjectInformation = downloadObjectInformation
            };
        }
        catch (DownloadInformationRetrieveException exception)
        {
            var templateLog = storageMessage.GetLogInfo();
            Log.Error(exception,
                      "Failed to generate download url for {objectName} in storage " + templateLog.Template,
                      templateLog.DataObjects.Prepend(request.ObjectPath).ToArray());
            return new GenerateObjectDownloadInformationRpcResponse
            {
                Result = RpcResponse.ResultType.Failed
            };
        }
    }
}
