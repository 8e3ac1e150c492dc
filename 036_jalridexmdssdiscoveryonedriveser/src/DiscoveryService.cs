/*
 * Handles the OneDrive (GraphSdk) side of discovery on the event bus: discovery requests, scan
 * stops, storage connection tests and download-information RPCs. OnStarted must run first, since
 * it subscribes all four handlers. A discovery request is read and checked, then its token is
 * registered with the cancellation handler under the request and scan ids. The work goes either to
 * the storage discovery handler or to a strategy built by the discovery factory. Once the storage
 * reads correctly, the request is always reported finished and its token entry removed, even on
 * failure or cancellation.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.discovery.onedrive.service
{
    /// <summary>
    /// Class representing a service used for handling discovery related events.
    /// </summary>
    internal sealed class DiscoveryService : IDiscoveryService
    {
        /// <summary>
        /// Shared by the discovery and scan-stop handlers; it keeps the registered tokens keyed by
        /// scan id and request id.
        /// </summary>
        private readonly IEventBusServiceWithPresignedUrlSupport _eventBusService;
        private readonly ICancellationEventHandler _cancellationEventHandler;
        /// <summary>
        /// Declared nullable, but the constructor never leaves it null, which is why later uses
        /// apply the null-forgiving operator.
        /// </summary>
        private readonly IDiscoveryFactory? _discoveryFactory;
        private readonly ITestStorageConnectionService? _testStorageConnectionService;
        private readonly IDiscoveryRequestFinishedHandler? _discoveryRequestFinishedHandler;
        private readonly IDownloadInformationRetriever _downloadInformationRetriever;
        private readonly IStorageDiscoveryHandler _storageDiscoveryHandler;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="eventBusService">A <see cref="IEventBusService"/> instance.</param>
        /// <param name="cancellationEventHandler">A <see cref="ICancellationEventHandler"/> instance.</param>
        /// <param name="discoveryFactory">A <see cref="IDiscoveryFactory"/> instance.</param>
        /// <param name="testStorageConnectionService">A <see cref="ITestStorageConnectionService"/> instance.</param>
        /// <param name="discoveryRequestFinishedHandler">A <see cref="IDiscoveryRequestFinishedHandler"/> instance.</param>
        /// <param name="downloadInformationRetriever">A <see cref="IDownloadInformationRetriever"/> instance.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public DiscoveryService(IEventBusServiceWithPresignedUrlSupport eventBusService, ICancellationEventHandler cancellationEventHandler,
            IDiscoveryFactory discoveryFactory, ITestStorageConnectionService testStorageConnectionService,
            IDiscoveryRequestFinishedHandler discoveryRequestFinishedHandler, IDownloadInformationRetriever downloadInformationRetriever,
            IStorageDiscoveryHandler storageDiscoveryHandler)
        {
            // Each of the seven dependencies is required; a null argument throws before any field
            // is used.
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _cancellationEventHandler =
                cancellationEventHandler ?? throw new ArgumentNullException(nameof(cancellationEventHandler));
            _discoveryFactory = discoveryFactory ?? throw new ArgumentNullException(nameof(discoveryFactory));
            _testStorageConnectionService = testStorageConnectionService ??
                                            throw new ArgumentNullException(nameof(testStorageConnectionService));
            _discoveryRequestFinishedHandler = discoveryRequestFinishedHandler ??
                                               throw new ArgumentNullException(nameof(discoveryRequestFinishedHandler));
            _downloadInformationRetriever = downloadInformationRetriever ?? throw new ArgumentNullException(nameof(downloadInformationRetriever));
            _storageDiscoveryHandler = storageDiscoveryHandler ?? throw new ArgumentNullException(nameof(storageDiscoveryHandler));
        }

        /// <summary>
        /// Method used to start the discovery service.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A task that handles current operation</returns>
        public async Task OnStarted(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Each subscription is awaited before the next, so the handlers may start receiving
            // events as soon as their own subscription completes.
            await _eventBusService.SubscribeToRequestDiscoveryEvent(RequestDiscoveryEventHandler, cancellationToken)
                .ConfigureAwait(false);
            await _eventBusService.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken)
                .ConfigureAwait(false);
            await _eventBusService.SubscribeToRequestTestStorageConnectionEvent(RequestTestStorageRpcEventHandler,
                cancellationToken).ConfigureAwait(false);
            await _eventBusService.SubscribeToDownloadObjectInformationRpcEvent(RequestGeneratePresignedUrlRpcEventHandler,
                cancellationToken);
        }

        private async Task RequestDiscoveryEventHandler(RequestDiscoveryEvent requestDiscoveryEvent,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The scan message is read first because every finished report needs it; if it cannot
            // be read, the request is only logged and never reported finished.
            var scanMessage = requestDiscoveryEvent.ScanMetadata.DeserializeMessage<ScanMessage>();
            if (scanMessage is null)
            {
                Log.Error("Failed to start OneDrive storage discovery. Scan information cannot be deserialized.");
                return;
            }

            var scanId = scanMessage.Id;
            // A default result is prepared in the Failed state, carrying the request's folder
            // details. Every early return and every non-cancellation exception below reports this
            // same failure.
            var discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(
                requestDiscoveryEvent.DiscoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Failed),
                requestDiscoveryEvent.DiscoveryInformation.GetFolderDetails());
            // Only GraphSdk storages belong to this worker; any other protocol is reported as
            // failed without touching the storage.
            if (requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType !=
                StorageProtocolType.GraphSdk)
            {
                Log.Error("Trying to start OneDrive storage discovery for a {storageProtocol} storage type",
                    requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType);
                await _discoveryRequestFinishedHandler!.HandleDiscoveryRequestFinished(
                        scanMessage,
                        discoveryRequestFinishedInformation,
                        requestDiscoveryEvent.MessagePriority,
                        cancellationToken)
                    .ConfigureAwait(false);

                return;
            }

            // The account metadata is attached to the storage here, so discovery and logging see
            // the account together with the storage.
            var storageMessage = requestDiscoveryEvent.StorageMetadata.DeserializeMessage<OneDriveStorageMessage>()?.WithAccount(requestDiscoveryEvent.AccountMetadata);
            if (storageMessage is null)
            {
                Log.Error("Failed to start OneDrive storage discovery for scan ID {scanId}. " +
                          "Storage information cannot be deserialized.", scanId);
                await _discoveryRequestFinishedHandler!.HandleDiscoveryRequestFinished(
                        scanMessage,
                        discoveryRequestFinishedInformation,
                        requestDiscoveryEvent.MessagePriority,
                        cancellationToken)
                    .ConfigureAwait(false);

                return;
            }

            try
            {
                // The token from the cancellation handler is the one discovery receives. Its map
                // entry is the link between this request and a later ScanStoppedEvent for the same
                // scan.
                var ctUpdated = _cancellationEventHandler.RegisterCancellationToken(requestDiscoveryEvent.Id,
                    scanId,
                    cancellationToken);
                // A whole-storage request lists the drives of the storage's owners; each drive then comes back as a folder request.
                discoveryRequestFinishedInformation = requestDiscoveryEvent.DiscoveryInformation is StorageDiscoveryInformation
                    ? await _storageDiscoveryHandler.HandleStorageDiscoveryInformation(storageMessage, ctUpdated.Token).ConfigureAwait(false)
                    : await _discoveryFactory!.CreateDiscoveryStrategy(
                        scanMessage.ScanType.GetValueOrDefault(),
                        requestDiscoveryEvent.DiscoveryInformation)
                    .StartDiscovery(
                        storageMessage,
                        JsonParser<AccountMessage>.Deserialize(requestDiscoveryEvent.AccountMetadata),
                        scanMessage,
                        requestDiscoveryEvent.DiscoveryInformation,
                        JsonParser<WorkflowMessage>.Deserialize(requestDiscoveryEvent.WorkflowMetadata),
                        ctUpdated.Token)
                    .ConfigureAwait(false);
                // The folder depth from the request is copied onto the result only when discovery
                // returns normally; the cancelled and failed results do not get it.
                discoveryRequestFinishedInformation.SetFolderDepth(requestDiscoveryEvent.DiscoveryInformation);
            }
            catch (OperationCanceledException)
            {
                // Cancellation replaces the failed default with a Cancelled state that has no
                // folder details.
                discoveryRequestFinishedInformation =
                    new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.Cancelled);
            }
            catch (DiscoveryException de)
            {
                // Both this catch and the general one below only log, so the Failed default
                // prepared earlier is what gets reported.
                var logData = storageMessage.GetLogInfo();
                Log.Error(de, "Storage Discovery has failed. Unable to retrieve objects for storage " +
                              logData.Template, logData.DataObjects);
            }
            catch (Exception ex)
            {
                var logData = storageMessage.GetLogInfo();
                Log.Error(ex,
                    "Storage Discovery for storage " + logData.Template + " has failed.", logData.DataObjects);
            }
            finally
            {
                // The finished report uses the handler's original token, not ctUpdated, so a
                // cancelled discovery still reports its outcome. The map entry for this request is
                // removed after the report is sent.
                await _discoveryRequestFinishedHandler!.HandleDiscoveryRequestFinished(scanMessage,
                        discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken)
                    .ConfigureAwait(false);
                _cancellationEventHandler.RemoveCtFromCancellationMap(scanId, requestDiscoveryEvent.Id, false);
            }
        }

        private Task ScanStoppedEventHandler(ScanStoppedEvent scanStoppedEvent,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Removes the entries of every request registered under the scan id, whichever of them
            // are still running.
            _cancellationEventHandler.RemoveAllCtFromCancellationMap(scanStoppedEvent.ScanId, true);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Answers a connection test. A wrong protocol or an unreadable storage returns
        /// FailedToTestStorage without calling the test service.
        /// </summary>
        private async Task<StorageValidationRpcResponse> RequestTestStorageRpcEventHandler(
            RequestTestStorageConnectionRpcEvent requestTestStorageConnectionRpcEvent,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType !=
                StorageProtocolType.GraphSdk)
            {
                Log.Error("Trying to test OneDrive connection for a {storageProtocol} storage type",
                    requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType);
                return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage };
            }

            // As in discovery, the account metadata is attached before the storage is tested.
            var storageMessage = requestTestStorageConnectionRpcEvent.StorageMetadata
                .DeserializeMessage<OneDriveStorageMessage>()?.WithAccount(requestTestStorageConnectionRpcEvent.AccountMetadata);

            var result = storageMessage is null
                ? new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage }
                : await _testStorageConnectionService!.TestConnection(storageMessage, cancellationToken)
                    .ConfigureAwait(false);

            return result;
        }

        private async Task<GenerateObjectDownloadInformationRpcResponse> RequestGeneratePresignedUrlRpcEventHandler(
            GenerateDownloadObjectInformationRpcEvent request,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The storage comes as JSON in the request itself. It gets the request's account
            // metadata, just as discovery requests do.
            var storageMessage = JsonParser<OneDriveStorageMessage>.Deserialize(request.StorageMessage)?.WithAccount(request.AccountMetadata);

            if (storageMessage is null)
            {
                // An unreadable storage is logged with the object path and answered with Failed
                // instead of throwing.
                Log.Error("Could not deserialize storage message for {objectPath} in order to generate the download url", request.ObjectPath);
                return await Task.FromResult(new GenerateObjectDownloadInformationRpcResponse
                {
                    Result = RpcResponse.ResultType.Failed
                });
            }

            try
            {
                // The download metadata is rebuilt from the request's path, size and stored object
                // metadata. The account is read separately from the same account metadata.
                var result = await _downloadInformationRetriever.Get(storageMessage, JsonParser<AccountMessage>.Deserialize(request.AccountMetadata),
                    new OneDriveObjectDownloadMetadata { ObjectPath = request.ObjectPath, ObjectSize = request.ObjectSize, ObjectStorageMetadata = request.ObjectStorageMetadata }, cancellationToken).ConfigureAwait(false);

                return await Task.FromResult(new GenerateObjectDownloadInformationRpcResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    DownloadObjectInformation = result
                });
            }
            catch (DownloadInformationRetrieveException dtre)
            {
                var logData = storageMessage.GetLogInfo();
                // The object path is put before the storage's log values so that it fills
                // {objectName} ahead of the template's storage placeholders.
                Log.Error(dtre, "Failed to generate download url for {objectName} in storage " + logData.Template, logData.DataObjects.Prepend(request.ObjectPath).ToArray());

                return await Task.FromResult(new GenerateObjectDownloadInformationRpcResponse
                {
                    Result = RpcResponse.ResultType.Failed
                });
            }
        }
    }
}
