/*
 * Handles one real-time protection event for Azure Blob storage: it unpacks the event's object
 * metadata, maps the event's object path onto the configured container, fetches that single blob
 * and passes it to the discovered-object handler. Each problem along the way (unreadable metadata,
 * a path outside the container, no blob returned, an ObjectDiscoveryException) is reported as a
 * failure through the same handler with a reason text instead of being thrown. Every return path
 * hands back the same finished-state result, created before any object work starts. The
 * folder-or-empty case is also logged, but only when the log aggregator approves the key built
 * from scan ID and path.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.discovery.azureblob.service {
    /// <summary>
    /// Provides methods to conduct an event based real time protection scan.
    /// </summary>
    internal sealed class EventBasedRtpDiscovery : IRtpDiscovery {
        /// <summary>
        /// Collaborators injected through the constructor; each is null-checked there, so none is
        /// null afterwards.
        /// </summary>
        private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
        private readonly ISingleObjectRetriever _singleObjectRetriever;
        private readonly IAzureBlobClientFactory _azureBlobClientFactory;
        private readonly ICommonLogAggregator _commonLogAggregator;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventBasedRtpDiscovery"/> class.
        /// </summary>
        /// <param name="azureBlobClientFactory">The cloud client factory to use.</param>
        /// <param name="singleObjectRetriever">Used to retrieve a single object.</param>
        /// <param name="objectDiscoveredHandler">Used to handle discovered objects.</param>
        /// <param name="commonLogAggregator">Aggregated log information.</param>
        public EventBasedRtpDiscovery(
            IAzureBlobClientFactory azureBlobClientFactory,
            ISingleObjectRetriever singleObjectRetriever,
            IObjectDiscoveredHandler objectDiscoveredHandler,
            ICommonLogAggregator commonLogAggregator) {
            _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
            _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
            _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
            _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
        }

        /// <inheritdoc cref="IRtpDiscovery.StartRealTimeDiscovery(StorageMessage, ScanMessage, DiscoveryInformation, CancellationToken)"/>
        public async Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(
            StorageMessage storageMessage,
            AccountMessage accountMessage,
            ScanMessage scanMessage,
            DiscoveryInformation discoveryInformation,
            WorkflowMessage workflowMessage,
            CancellationToken cancellationToken = default) {
            // A request already cancelled throws before any result is built or any failure is
            // reported.
            cancellationToken.ThrowIfCancellationRequested();

            // The result depends only on the discovery information's finished state, so the
            // outcome of the object work below never changes what the caller receives.
            var result = new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState());
            // Only object discovery information carries per-object metadata; any other kind
            // finishes at once without reporting a failure.
            if (discoveryInformation is not ObjectDiscoveryInformation objectDiscoveryInformation) {
                return result;
            }

            // ObjectMetadata holds the event as JSON; if it yields null, no object ID is known, so
            // the method returns without reporting a failure.
            var eventInformation =
                JsonParser<EventBasedDiscoveryInformation>.Deserialize(objectDiscoveryInformation.ObjectMetadata);
            if (eventInformation is null) {
                return result;
            }

            // The event metadata is a second JSON layer inside the event information; without an
            // object path there is nothing to fetch, so the failure is reported with an empty
            // path.
            var eventMetadata = JsonParser<ObjectEventMetadata>.Deserialize(eventInformation.EventMetadata);
            if (eventMetadata?.ObjectPath is null) {
                Log.Error("Unable to start event based discovery because no discovery information has been " +
                          "received. ObjectId: {objectId}",
                    eventInformation.ObjectId);
                await HandleObjectDiscoveryFailed(scanMessage, string.Empty, eventInformation.ObjectId,
                        "Failed to deserialize event metadata", cancellationToken)
                    .ConfigureAwait(false);
                return result;
            }

            var objectPath = eventMetadata.ObjectPath;
            // Direct cast: a storage message of any other type throws InvalidCastException here
            // rather than reporting a failure.
            var azureBlobStorageMessage = (AzureBlobStorageMessage) storageMessage;
            // Event paths carry the container as their first segment. With container "data", the
            // path "data/a/b.txt" matches the prefix "data/", while "other/b.txt" and a bare
            // "data" do not. The ordinal comparison makes case significant.
            if (objectPath.StartsWith(azureBlobStorageMessage.AzureBlobSource.Container + "/",
                StringComparison.Ordinal)) {
                objectPath = AzureBlobHelpers.RemoveContainerFromPath(objectPath,
                    azureBlobStorageMessage.AzureBlobSource.Container);
            } else {
                Log.Debug("Object path is not part of the storage configuration. ObjectId: {objectId}",
                    eventInformation.ObjectId);
                // Failure reports use the original container-qualified path, not the stripped one;
                // the same holds for the reports further down.
                await HandleObjectDiscoveryFailed(scanMessage, eventMetadata.ObjectPath, eventInformation.ObjectId,
                        "Object path is not part of the storage configuration", cancellationToken)
                    .ConfigureAwait(false);
                return result;
            }

            // Only ObjectDiscoveryException is caught; any other exception, including
            // cancellation, reaches the caller.
            try {
                var containerClient =
                    _azureBlobClientFactory.GetBlobContainerClient(
                        azureBlobStorageMessage.AzureBlobCredentials,
                        azureBlobStorageMessage.AzureBlobSource.Container);

                // Retrieval uses the path left after removing the container, resolved against a
                // client for that container.
                var blob =
                    await _singleObjectRetriever.GetSingleObject(containerClient, azureBlobStorageMessage, objectPath, cancellationToken)
                        .ConfigureAwait(false);

                // A null blob is treated as a folder or empty object: it is logged, subject to the
                // aggregator, and then reported as a failure.
                if (blob is null) {
                    await LogObjectIsFolderOrEmpty(scanMessage.Id, eventMetadata.ObjectPath, storageMessage,
                        cancellationToken).ConfigureAwait(false);
                    await HandleObjectDiscoveryFailed(scanMessage, eventMetadata.ObjectPath,
                            eventInformation.ObjectId,
                            "Object is folder or empty", cancellationToken)
                        .ConfigureAwait(false);
                    return result;
                }

                // On success the blob goes on as a normal discovery, tagged with the object ID
                // taken from the event.
                await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(blob, azureBlobStorageMessage, scanMessage,
                    ObjectDiscoveryType.Discovery, eventInformation.ObjectId, cancellationToken).ConfigureAwait(false);
            } catch (ObjectDiscoveryException e) {
                var logInfoStorage = storageMessage.GetLogInfo();
                var logInfoScan = scanMessage.GetLogInfo();
                // The template is joined from fixed text and the storage and scan templates, so
                // the arguments must follow the same order. The two Prepend calls put the path
                // first and the object ID second, followed by the storage data objects and then
                // the scan data objects.
                Log.Error(e,
                    "Exception while processing Azure Blob {objectPath} with ID {objectId} from storage " +
                    logInfoStorage.Template + " in RTP scan " + logInfoScan.Template,
                    logInfoStorage.DataObjects.Concat(logInfoScan.DataObjects)
                        .Prepend(eventInformation.ObjectId).Prepend(eventMetadata.ObjectPath).ToArray());
                await HandleObjectDiscoveryFailed(scanMessage, eventMetadata.ObjectPath, eventInformation.ObjectId,
                    "Exception while processing the object. " + e.Message, cancellationToken).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Logs that an object is a folder or empty.
        /// </summary>
        /// <param name="scanId">The unique ID of the scan request.</param>
        /// <param name="objectPath">The path of the failed Azure Blob object.</param>
        /// <param name="storageMessage">The storage which caused the issue.</param>
        /// <param name="cancellationToken">Used to cancel the asynchronous request.</param>
        private async Task LogObjectIsFolderOrEmpty(string scanId, string objectPath, StorageMessage storageMessage,
            CancellationToken cancellationToken) {
            // The key is the readable message text, while commonLogKey joins scan ID and path with
            // no separator, so scan "s1" with path "/a" yields "s1/a".
            var key = $"Path {objectPath} in storage {storageMessage.Name} is folder or empty.";
            var commonLogKey = scanId + objectPath;
            var correlationNeeded =
                await _commonLogAggregator.ShouldLog(commonLogKey, nameof(LogObjectIsFolderOrEmpty), key, cancellationToken)
                    .ConfigureAwait(false);
            // Nothing is written unless the aggregator's ShouldLog returns true for this key.
            if (correlationNeeded) {
                var logInfo = storageMessage.GetLogInfo();
                // The path is prepended so it fills {objectPath}, which comes before the
                // placeholders of the storage template.
                Log.Information("Path {objectPath} in storage " + logInfo.Template + " is folder or empty.",
                    logInfo.DataObjects.Prepend(objectPath).ToArray());
            }
        }

        /// <summary>
        /// Handles failed objects for RTP.
        /// </summary>
        /// <param name="scanMessage">The scan message.</param>
        /// <param name="objectPath">The path of the object.</param>
        /// <param name="objectId">The unique ID of the object if available, or null.</param>
        /// <param name="reason">The reason the object failed.</param>
        /// <param name="cancellationToken">Used to cancel the asynchronous request.</param>
        private async Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, string objectPath, string objectId,
            string reason, CancellationToken cancellationToken) {
            // Checking here means a cancelled request throws OperationCanceledException from any
            // failure path instead of recording the failure.
            cancellationToken.ThrowIfCancellationRequested();
            // The failure information carries the path, null in its second slot and the object ID;
            // the failure type is always Discovery for this class.
            await _objectDiscoveredHandler.HandleObjectDiscoveryFailed(scanMessage,
                new ObjectDiscoveryFailedInformation(objectPath, null, objectId), ObjectDiscoveryFailedType.Discovery,
                reason, cancellationToken).ConfigureAwait(false);
        }
    }
}
