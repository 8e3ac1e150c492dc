/*
 * Re-examines one object named in the discovery information's JSON metadata. It parses that
 * metadata into the object's path, id and hash. It then builds an S3 client from the storage
 * credentials, fetches that single object, and passes it to the discovered-object handler. Every
 * path returns the same NotApplicable result. An ObjectDiscoveryException is logged and reported
 * to the handler as a failed rediscovery, while any other exception propagates.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class Rediscovery(
    IAmazonClientFactory amazonClientFactory,
    ISingleObjectRetriever singleObjectRetriever,
    IObjectDiscoveredHandler objectDiscoveredHandler)
    : IDiscovery
{
    private readonly IAmazonClientFactory _amazonClientFactory = amazonClientFactory
                                                                 ?? throw new ArgumentNullException(
                                                                     nameof(amazonClientFactory));

    private readonly ISingleObjectRetriever
        _singleObjectRetriever = singleObjectRetriever
                                 ?? throw new ArgumentNullException(nameof(singleObjectRetriever));

    private readonly IObjectDiscoveredHandler
        _objectDiscoveredHandler = objectDiscoveredHandler
                                   ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(
        StorageMessage storageMessage,
        AccountMessage accountMessage,
        ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation,
        WorkflowMessage workflowMessage,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before any parsing or network work starts.
        cancellationToken.ThrowIfCancellationRequested();

        var result =
            new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.NotApplicable);

        // Any other kind of discovery information, or blank metadata, leaves nothing to
        // rediscover.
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

        // The log data is built before the try block so that the catch block can use it.
        var objectInformationLogData = objectInformation.GetLogInfo();

        try
        {
            // The storage message must be an AmazonSdkStorageMessage. Otherwise the cast throws
            // InvalidCastException, which the catch below does not handle.
            var amazonStorageMessage = (AmazonSdkStorageMessage)storageMessage;
            var amazonClient =
                _amazonClientFactory.CreateAmazonS3Client(amazonStorageMessage.AmazonSdkCredentials,
                    cancellationToken);
            var obj =
                await _singleObjectRetriever
                    .GetSingleObject(amazonClient, amazonStorageMessage, objectInformation.Path, cancellationToken)
                    .ConfigureAwait(false);

            // A null result is only logged, and the handler is not called.
            if (obj == null)
            {
                Log.Information($"{objectInformationLogData.Template} is empty.", objectInformationLogData.DataObjects);
                return result;
            }

            // The discovery type comes from the discovery information and falls back to
            // Rediscovery when that gives null; the object's id is passed on with it.
            await _objectDiscoveredHandler
                .HandleObjectDiscoveryFinished(obj, amazonStorageMessage, scanMessage,
                    discoveryInformation.GetObjectDiscoveryType() ?? ObjectDiscoveryType.Rediscovery, objectInformation.Id, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (ObjectDiscoveryException e)
        {
            var storageMessageLogData = storageMessage.GetLogInfo();
            var scanMessageLogData = scanMessage.GetLogInfo();
            var data = objectInformationLogData.DataObjects
                .Concat(storageMessageLogData.DataObjects)
                .Concat(scanMessageLogData.DataObjects);
            Log.Error(e,
                $"Exception while processing Amazon SDK object {objectInformationLogData.Template} from storage {storageMessageLogData.Template} of scan {scanMessageLogData.Template}.",
                data.ToArray());
            // The failure is reported with the object's path and hash and with the exception
            // message.
            await _objectDiscoveredHandler.HandleObjectDiscoveryFailed(scanMessage,
                    new ObjectDiscoveryFailedInformation(objectInformation.Path, objectInformation.Hash), ObjectDiscoveryFailedType.Rediscovery,
                    e.Message, cancellationToken)
                .ConfigureAwait(false);
        }

        return result;
    }
}
