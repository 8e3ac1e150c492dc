/*
 * Rediscovers one known OneDrive object. It reads the object's stored metadata from the discovery
 * information, looks up the owner, fetches the current drive item and hands it to the
 * discovered-object handler. The result object is built first and returned on every path, so
 * callers get the same finished state whether the object was handled, skipped or failed. Missing
 * or unparsable metadata, an unknown owner and a missing item all end the run without an error. An
 * ObjectDiscoveryException is logged and reported as a rediscovery failure rather than propagated.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using Serilog;

namespace jalridex.mdss.discovery.onedrive.service;

internal sealed class Rediscovery : IDiscovery
{
    private readonly ISingleObjectRetriever _singleObjectRetriever;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
    private readonly IObjectOwnerHelper _objectOwnerHelper;

    public Rediscovery(ISingleObjectRetriever singleObjectRetriever, IObjectDiscoveredHandler objectDiscoveredHandler,
        IObjectOwnerHelper objectOwnerHelper)
    {
        _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
        _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        _objectOwnerHelper = objectOwnerHelper ?? throw new ArgumentNullException(nameof(objectOwnerHelper));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Built before any check so that each early return below still carries the finished state
        // taken from the discovery information.
        var result = new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState());

        // Only ObjectDiscoveryInformation with non-blank ObjectMetadata can be rediscovered;
        // anything else returns at once.
        if (discoveryInformation is not ObjectDiscoveryInformation objectDiscoveryInformation ||
            string.IsNullOrWhiteSpace(objectDiscoveryInformation.ObjectMetadata))
        {
            return result;
        }

        var objectInformation =
            JsonParser<ObjectInformation>.Deserialize(objectDiscoveryInformation.ObjectMetadata);
        if (objectInformation == null)
        {
            return result;
        }

        // The nested storage metadata supplies the OneDrive ids used below: UserId and ODataType
        // for the owner, and DriveId and DriveItemId for the item.
        var objectStorageMetadata = JsonParser<OneDriveObjectStorageMetadata>.Deserialize(objectInformation.ObjectStorageMetadata);
        if (objectStorageMetadata == null)
        {
            return result;
        }

        var objectInformationLogData = objectInformation.GetLogInfo();

        try
        {
            // Precondition: the storage message must be a OneDriveStorageMessage. Any other type
            // throws InvalidCastException, which the catch below does not handle.
            var oneDriveStorageMessage = (OneDriveStorageMessage) storageMessage;
            
            // A null owner, whether not found or of an unrecognised OData type, ends the run
            // before the drive item is requested.
            var objectOwner = await _objectOwnerHelper.GetObjectOwner(objectStorageMetadata.UserId, objectStorageMetadata.ODataType,
                oneDriveStorageMessage, cancellationToken).ConfigureAwait(false);
            
            if (objectOwner == null)
            {
                return result;
            }

            var driveItem = await _singleObjectRetriever.GetSingleObject(oneDriveStorageMessage,
                objectStorageMetadata.DriveItemId, objectStorageMetadata.DriveId, cancellationToken).ConfigureAwait(false);

            // A missing drive item is logged at information level only; no failure is reported to
            // the handler.
            if (driveItem == null)
            {
                Log.Information($"{objectInformationLogData.Template} is empty.", objectInformationLogData.DataObjects);
                return result;
            }

            // Uses the discovery type carried by the discovery information and falls back to
            // Rediscovery when it is null. The stored object's Id is passed along with the item.
            await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(driveItem, objectOwner, scanMessage,
                discoveryInformation.GetObjectDiscoveryType() ?? ObjectDiscoveryType.Rediscovery, cancellationToken, objectInformation.Id).ConfigureAwait(false);
        }
        catch (ObjectDiscoveryException odEx)
        {
            var storageMessageLogData = storageMessage.GetLogInfo();
            var scanMessageLogData = scanMessage.GetLogInfo();
            // The three DataObjects arrays are concatenated in the order object, storage, scan,
            // the same order in which their templates appear in the message.
            Log.Error(odEx,
                $"Exception while processing OneDrive object {objectInformationLogData.Template} from storage {storageMessageLogData.Template} of scan {scanMessageLogData.Template}.",
                objectInformationLogData.DataObjects.Concat(storageMessageLogData.DataObjects)
                    .Concat(scanMessageLogData.DataObjects).ToArray());

            // The failure is reported using the path and hash from the stored metadata, together
            // with the exception message.
            await _objectDiscoveredHandler.HandleObjectDiscoveryFailed(scanMessage,
                new ObjectDiscoveryFailedInformation(objectInformation.Path, objectInformation.Hash),
                ObjectDiscoveryFailedType.Rediscovery, odEx.Message, cancellationToken).ConfigureAwait(false);
        }

        return result;
    }
}
