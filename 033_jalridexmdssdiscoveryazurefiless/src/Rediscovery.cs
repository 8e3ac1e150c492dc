/*
 * Re-checks one share object named in a rediscovery request. It reads the object's stored
 * information from JSON metadata, fetches the current object from the share, and then reports it
 * as discovered or reports a rediscovery failure. Each normal return carries the same finished
 * state, derived from the discovery information.
 */
using jalridex.mdss.azurefiles;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.discovery.azurefiles.service
{
    internal sealed class Rediscovery : IDiscovery
    {
        private readonly IAzureFilesClientFactory _azureFilesClientFactory;
        private readonly ISingleObjectRetriever _singleObjectRetriever;
        private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;

        public Rediscovery(IAzureFilesClientFactory azureFilesClientFactory,
            ISingleObjectRetriever singleObjectRetriever, IObjectDiscoveredHandler objectDiscoveredHandler)
        {
            _azureFilesClientFactory = azureFilesClientFactory ?? throw new ArgumentNullException(nameof(azureFilesClientFactory));
            _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
            _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        }

        public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage,
            DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Built up front so that every early return reports the same finished state; no folder
            // details or subfolders are added.
            var result = new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState());

            // Requests that are not object requests, or that have blank metadata, end quietly with
            // no object handled.
            if (discoveryInformation is not ObjectDiscoveryInformation objectDiscoveryInformation ||
                string.IsNullOrWhiteSpace(objectDiscoveryInformation.ObjectMetadata))
            {
                return result;
            }

            // The cast throws InvalidCastException for any other storage message type, and nothing
            // below catches it.
            var azureFilesStorageMessage = (AzureFilesStorageMessage)storageMessage;
            var shareClient =
                _azureFilesClientFactory.CreateShareClient(azureFilesStorageMessage.AzureFilesCredentials, cancellationToken);

            var objectInformation =
                JsonParser<ObjectInformation>.Deserialize(objectDiscoveryInformation.ObjectMetadata);
            // Metadata that deserializes to null ends the request without a failure report.
            if (objectInformation == null)
            {
                return result;
            }

            var objectInformationLogData = objectInformation.GetLogInfo();
            try
            {
                var azureFilesObject = await _singleObjectRetriever.GetSingleObject(shareClient, azureFilesStorageMessage,
                    objectInformation.Path, cancellationToken).ConfigureAwait(false);
                // A null from the retriever is logged at information level and is not treated as a
                // failure.
                if (azureFilesObject == null)
                {
                    Log.Information(objectInformationLogData.Template + @" is empty.", objectInformationLogData.DataObjects);
                    return result;
                }

                // The discovery type comes from the request when it has one and otherwise defaults
                // to Rediscovery; the stored object's Id is passed along.
                await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(azureFilesObject,
                    azureFilesStorageMessage, scanMessage,
                    discoveryInformation.GetObjectDiscoveryType() ?? ObjectDiscoveryType.Rediscovery, cancellationToken, objectInformation.Id).ConfigureAwait(false);
            }
            catch (ObjectDiscoveryException ex)
            {
                // Only ObjectDiscoveryException is caught. It is logged with object, storage and
                // scan details and reported as a failure using the stored path and hash; any other
                // exception reaches the caller.
                var storageMessageLog = storageMessage.GetLogInfo();
                var scanMessageLog = scanMessage.GetLogInfo();
                Log.Error(ex,
                    $@"Exception while processing Azure Files object {objectInformationLogData.Template} from storage {storageMessageLog.Template} of scan {scanMessageLog.Template}.",
                    objectInformationLogData.DataObjects.Concat(storageMessageLog.DataObjects).Concat(scanMessageLog.DataObjects).ToArray());
                await _objectDiscoveredHandler.HandleObjectDiscoveryFailed(scanMessage, new ObjectDiscoveryFailedInformation(objectInformation.Path,
                    objectInformation.Hash), ObjectDiscoveryFailedType.Rediscovery, ex.Message, cancellationToken).ConfigureAwait(false);
            }

            return result;
        }
    }
}
