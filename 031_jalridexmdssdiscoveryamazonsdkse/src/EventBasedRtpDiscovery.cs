/*
 * Handles a real-time request for one S3 object. The object key is read from event metadata nested
 * in the ObjectMetadata of an ObjectDiscoveryInformation, decoded, looked up with a client built
 * from the storage's credentials, and handed to the discovered handler. Every path returns the
 * same finished information built from the request's state; per-object problems are reported
 * separately through HandleObjectDiscoveryFailed. The folder-or-empty log line goes through the
 * common log aggregator, which decides whether it is written.
 */
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using Newtonsoft.Json;
using Serilog;

namespace jalridex.mdss.discovery.amazonsdk.service;

/// <summary>
/// Real-time discovery of the one object named by an S3 event notification (its "s3.object.key").
/// </summary>
internal sealed class EventBasedRtpDiscovery(
    IAmazonClientFactory amazonClientFactory,
    ISingleObjectRetriever singleObjectRetriever,
    IObjectDiscoveredHandler objectDiscoveredHandler,
    ICommonLogAggregator commonLogAggregator) : IRtpDiscovery
{
    public async Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage, AccountMessage accountMessage,
        ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Built first, so every early return answers with the same state derived from the
        // discovery information.
        var result = new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState());
        // Any other discovery information type returns without a failure report.
        if (discoveryInformation is not ObjectDiscoveryInformation objectDiscoveryInformation)
        {
            return result;
        }

        var eventInformation = JsonParser<EventBasedDiscoveryInformation>.Deserialize(objectDiscoveryInformation.ObjectMetadata);
        // No failure is reported here, since the object id to report lives inside
        // eventInformation.
        if (eventInformation is null)
        {
            return result;
        }

        // EventMetadata is a second JSON string nested in the first and is read with
        // ObjectEventMetadataConverter. A null result or a missing path is reported as failed with
        // an empty path.
        var eventMetadata = JsonParser<ObjectEventMetadata>.Deserialize(eventInformation.EventMetadata,
            new JsonSerializerSettings { Converters = { new ObjectEventMetadataConverter() } });
        if (eventMetadata?.ObjectPath is null)
        {
            Log.Error("Unable to start event based discovery because no discovery information has been received. ObjectId: {objectId}", eventInformation.ObjectId);
            await HandleObjectDiscoveryFailed(scanMessage, string.Empty, eventInformation.ObjectId, "Failed to deserialize event metadata", cancellationToken).ConfigureAwait(false);
            return result;
        }

        // Keys in S3 notifications are URL-encoded (a space arrives as "+").
        var objectKey = Uri.UnescapeDataString(eventMetadata.ObjectPath.Replace('+', ' '));
        // The plus replacement runs before unescaping, so an encoded plus survives: "a+b%2Bc"
        // becomes "a b+c". The cast is outside the try, so a non-S3 message throws.
        var amazonStorageMessage = (AmazonSdkStorageMessage)storageMessage;
        try
        {
            // The client is disposed when the try block ends, after the handler has finished with
            // the object.
            using var amazonClient = amazonClientFactory.CreateAmazonS3Client(amazonStorageMessage.AmazonSdkCredentials, cancellationToken);
            var s3Object = await singleObjectRetriever.GetSingleObject(amazonClient, amazonStorageMessage, objectKey, cancellationToken).ConfigureAwait(false);
            // A null object is treated as a folder or empty key, is logged through the aggregator,
            // and is reported failed with the decoded key.
            if (s3Object is null)
            {
                await LogObjectIsFolderOrEmpty(scanMessage.Id, objectKey, storageMessage, cancellationToken).ConfigureAwait(false);
                await HandleObjectDiscoveryFailed(scanMessage, objectKey, eventInformation.ObjectId, "Object is folder or empty", cancellationToken).ConfigureAwait(false);
                return result;
            }

            await objectDiscoveredHandler.HandleObjectDiscoveryFinished(s3Object, amazonStorageMessage, scanMessage, ObjectDiscoveryType.Discovery,
                eventInformation.ObjectId, cancellationToken).ConfigureAwait(false);
        }
        catch (ObjectDiscoveryException e)
        {
            // Only ObjectDiscoveryException is caught; anything else, including errors from client
            // creation, leaves the method. Values are prepended in reverse, giving objectKey,
            // objectId, storage data, then scan data, which is the order of the template's
            // placeholders.
            var logInfoStorage = storageMessage.GetLogInfo();
            var logInfoScan = scanMessage.GetLogInfo();
            Log.Error(e, "Exception while processing Amazon SDK object {objectPath} with ID {objectId} from storage " + logInfoStorage.Template + " in RTP scan " + logInfoScan.Template,
                logInfoStorage.DataObjects.Concat(logInfoScan.DataObjects).Prepend(eventInformation.ObjectId).Prepend(objectKey).ToArray());
            await HandleObjectDiscoveryFailed(scanMessage, objectKey, eventInformation.ObjectId, "Exception while processing the object. " + e.Message, cancellationToken).ConfigureAwait(false);
        }

        return result;
    }

    private async Task LogObjectIsFolderOrEmpty(string scanId, string objectPath, StorageMessage storageMessage, CancellationToken cancellationToken)
    {
        var key = $"Path {objectPath} in storage {storageMessage.Name} is folder or empty.";
        // The identity passed is scan id and path joined without a separator, along with this
        // method's name and the readable key text.
        if (await commonLogAggregator.ShouldLog(scanId + objectPath, nameof(LogObjectIsFolderOrEmpty), key, cancellationToken).ConfigureAwait(false))
        {
            var logInfo = storageMessage.GetLogInfo();
            Log.Information("Path {objectPath} in storage " + logInfo.Template + " is folder or empty.", logInfo.DataObjects.Prepend(objectPath).ToArray());
        }
    }

    /// <summary>
    /// Always reports the Discovery failure type, with path and object id in
    /// ObjectDiscoveryFailedInformation and its middle value null.
    /// </summary>
    private Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, string objectPath, string objectId, string reason, CancellationToken cancellationToken) =>
        objectDiscoveredHandler.HandleObjectDiscoveryFailed(scanMessage, new ObjectDiscoveryFailedInformation(objectPath, null, objectId),
            ObjectDiscoveryFailedType.Discovery, reason, cancellationToken);
}
