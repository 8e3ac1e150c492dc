/*
 * Rediscovers the single object named in an ObjectDiscoveryInformation request. It parses the
 * object metadata JSON into ObjectInformation and builds a client from the storage credentials. It
 * then fetches that object and passes it to the discovered handler together with the object's id.
 * Every path returns the same finished information, so a wrong request type, blank or unparsable
 * metadata, an absent object or a handled failure all finish normally. Only
 * ObjectDiscoveryException becomes a failed-object report; other exceptions propagate.
 */
using Aliyun.OSS;
using jalridex.mdcs.common;
using jalridex.mdss.alibaba;
using jalridex.mdss.discovery.alibabacloud.service;
using Serilog;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class Rediscovery(
    IAlibabaCloudClientFactory alibabaCloudClientFactory,
    ISingleObjectRetriever singleObjectRetriever,
    IObjectDiscoveredHandler objectDiscoveredHandler)
    : IDiscovery
{
    private readonly IAlibabaCloudClientFactory _alibabaCloudClientFactory = alibabaCloudClientFactory ?? throw new ArgumentNullException(nameof(alibabaCloudClientFactory));
    private readonly ISingleObjectRetriever _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Built first so that every early return still reports the request's finished state.
        var finishedInformation = new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState());

        // Non-object requests and blank metadata return before any client is created.
        if (discoveryInformation is not ObjectDiscoveryInformation objectDiscoveryInformation || string.IsNullOrWhiteSpace(objectDiscoveryInformation.ObjectMetadata))
        {
            return finishedInformation;
        }

        // The cast throws InvalidCastException for any other StorageMessage subtype.
        var alibabaStorageMessage = (AlibabaCloudStorageMessage)storageMessage;

        var alibabaCloudClient = await _alibabaCloudClientFactory.CreateAlibabaCloudClient(alibabaStorageMessage.AlibabaCloudCredentials).ConfigureAwait(false);

        var objectInformation = JsonParser<ObjectInformation>.Deserialize(objectDiscoveryInformation.ObjectMetadata);

        // Metadata that parses to null ends the request quietly, without a failure report.
        if (objectInformation == null)
        {
            return finishedInformation;
        }

        var objectInformationLogData = objectInformation.GetLogInfo();

        try
        {
            var ossObject = _singleObjectRetriever.GetSingleObject(alibabaCloudClient, alibabaStorageMessage, objectInformation.Path);

            if (ossObject == null)
            {
                // An object that cannot be found is logged at information level and is not
                // reported as failed.
                Log.Information($"{objectInformationLogData.Template} is empty.", objectInformationLogData.DataObjects);
                return finishedInformation;
            };

            // The discovery type carried by the request wins; ObjectDiscoveryType.Rediscovery is
            // used only when the request gives none.
            await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(ossObject, alibabaStorageMessage, scanMessage, discoveryInformation.GetObjectDiscoveryType() ?? ObjectDiscoveryType.Rediscovery,
                objectInformation.Id, cancellationToken).ConfigureAwait(false);
        }
        catch (ObjectDiscoveryException e)
        {
            var storageLogData = storageMessage.GetLogInfo();
            var scanLogInfo = scanMessage.GetLogInfo();

            Log.Error(e, $"Exception while processing Alibaba Cloud object {objectInformationLogData.Template} from storage {storageLogData.Template} of scan {scanLogInfo.Template}.",
                [.. objectInformationLogData.DataObjects, .. storageLogData.DataObjects, .. scanLogInfo.DataObjects]);


            // The failure is identified by the path and hash from the parsed metadata, since no
            // OSS object is guaranteed at this point.
            await _objectDiscoveredHandler.HandleObjectDiscoveryFailed(scanMessage, new ObjectDiscoveryFailedInformation(objectInformation.Path, objectInformation.Hash),
                ObjectDiscoveryFailedType.Rediscovery, e.Message, cancellationToken).ConfigureAwait(false);
        }

        return finishedInformation;
    }
}
