/*
 * Re-processes one previously discovered blob. The blob is described by JSON object metadata in
 * the discovery information. The metadata is parsed, the container is stripped from its path, the
 * blob is fetched, and it is passed to the discovered-object handler with its stored Id. An object
 * discovery failure is logged and reported through the handler as a rediscovery failure. Every
 * path returns the same NotApplicable result.
 */
using Azure.Storage.Blobs;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using Serilog;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.discovery.azureblob.service;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal sealed class Rediscovery : IDiscovery
    {
        private readonly IAzureBlobClientFactory _azureBlobClientFactory;
        private readonly ISingleObjectRetriever _singleObjectRetriever;
        private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;

        public Rediscovery(IAzureBlobClientFactory azureBlobClientFactory,
            ISingleObjectRetriever singleObjectRetriever,
            IObjectDiscoveredHandler objectDiscoveredHandler)
        {
            _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
            _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
            _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        }

        public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage,
            DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked once up front; later calls receive the token.
            cancellationToken.ThrowIfCancellationRequested();

            // Success, the skip paths and handled failures all return this same NotApplicable
            // result.
            DiscoveryRequestFinishedInformation result = new(DiscoveryRequestFinishedState.NotApplicable);

            // A request that carries no object metadata, or only blank metadata, returns without
            // touching storage.
            if (discoveryInformation is not ObjectDiscoveryInformation objectInformation || string.IsNullOrWhiteSpace(objectInformation.ObjectMetadata))
            {
                return result;
            }

            // The cast throws InvalidCastException for any other storage type, and nothing here
            // catches it.
            var azureBlobStorage = (AzureBlobStorageMessage)storageMessage;
            // The container client is created before the metadata is parsed, so it is built even
            // when parsing returns null.
            var azureBlobClient = _azureBlobClientFactory.GetBlobContainerClient(azureBlobStorage.AzureBlobCredentials, azureBlobStorage.AzureBlobSource.Container);
            var container = azureBlobStorage.AzureBlobSource.Container;

            var objectMetadata = JsonParser<ObjectInformation>.Deserialize(objectInformation.ObjectMetadata);
            if (objectMetadata == null)
            {
                return result;
            }

            // The lookup uses the path returned by RemoveContainerFromPath, while the failure
            // report below uses the unmodified metadata Path.
            var objectPath = AzureBlobHelpers.RemoveContainerFromPath(objectMetadata.Path, container);
            var objectInformationLogData = objectMetadata.GetLogInfo();
            try
            {
                var blobObject = await _singleObjectRetriever.GetSingleObject(azureBlobClient, azureBlobStorage, objectPath, cancellationToken).ConfigureAwait(false);
                // A null result from the single-object retriever is logged and skipped; nothing is
                // reported to the handler.
                if (blobObject == null)
                {
                    Log.Error(objectInformationLogData.Template + "is archived or empty.", objectInformationLogData.DataObjects);

                    return result;
                }

                // The discovery type comes from the request and falls back to Rediscovery; the
                // stored Id is passed, where regular discovery passes null.
                await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(blobObject, azureBlobStorage, scanMessage, discoveryInformation.GetObjectDiscoveryType() ?? ObjectDiscoveryType.Rediscovery,
                    objectMetadata.Id, cancellationToken).ConfigureAwait(false);
            }
            catch (ObjectDiscoveryException e)
            {
                var storageLog = storageMessage.GetLogInfo();
                var scanLog = scanMessage.GetLogInfo();

                // The three templates are joined in the same order as their data arrays (object,
                // storage, scan), so the placeholders line up.
                Log.Error(e, $"Exception while processing Azure Blob object {objectInformationLogData.Template} from storage {storageLog.Template} of scan {scanLog.Template}.",
                    objectInformationLogData.DataObjects.Concat(storageLog.DataObjects).Concat(scanLog.DataObjects).ToArray());

                await _objectDiscoveredHandler.HandleObjectDiscoveryFailed(scanMessage,
                    new ObjectDiscoveryFailedInformation(objectMetadata.Path, objectMetadata.Hash),
                    ObjectDiscoveryFailedType.Rediscovery, e.Message, cancellationToken).ConfigureAwait(false);
            }

            return result;
        }
    }
}
