/*
 * Processes one storage object reported by an event. The code unpacks the discovery information,
 * reads the nested event metadata and checks the object path against the configured folder. It
 * then fetches the object summary through a freshly created client and passes it to the
 * discovered-object handler. Each rejected case goes through HandleObjectDiscoveryFailed and then
 * returns the finished information built at the start, so the caller gets the same result whether
 * the object succeeded or failed. Only ObjectDiscoveryException is absorbed; anything else reaches
 * the caller.
 */
using System.Linq;
using Aliyun.OSS;
using jalridex.mdcs.common;
using jalridex.mdss.alibaba;
using jalridex.mdss.caching;
using Serilog;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class EventBasedRtpDiscovery : IRtpDiscovery
{
    private readonly IAlibabaCloudClientFactory _alibabaCloudClientFactory;
    private readonly ISingleObjectRetriever _singleObjectRetriever;
    private readonly ICommonLogAggregator _commonLogAggregator;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;

    /// <summary>
    /// All four dependencies are required; a null argument fails at construction with
    /// ArgumentNullException rather than later inside a discovery call.
    /// </summary>
    public EventBasedRtpDiscovery(IAlibabaCloudClientFactory alibabaCloudClientFactory,
                                  ISingleObjectRetriever singleObjectRetriever,
                                  ICommonLogAggregator commonLogAggregator,
                                  IObjectDiscoveredHandler objectDiscoveredHandler)
    {
        _alibabaCloudClientFactory = alibabaCloudClientFactory ?? throw new ArgumentNullException(nameof(alibabaCloudClientFactory));
        _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
        _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
        _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage,
                                                                                  AccountMessage accountMessage,
                                                                                  ScanMessage scanMessage,
                                                                                  DiscoveryInformation discoveryInformation,
                                                                                  WorkflowMessage workflowMessage,
                                                                                  CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Built once before any checks, and every return path hands back this same instance, so
        // the outcome of processing the object never changes the returned state.
        DiscoveryRequestFinishedInformation discoveryRequestFinishedInfo = new(discoveryInformation.GetDiscoveryRequestFinishedState());
        // Discovery information of any other type ends the call quietly, without reporting a
        // failure.
        if (discoveryInformation is not ObjectDiscoveryInformation objDiscoveryInformation) return discoveryRequestFinishedInfo;

        // A null parse result returns without reporting a failure, since there is no ObjectId yet
        // to report against.
        EventBasedDiscoveryInformation? discoveryInfo = JsonParser<EventBasedDiscoveryInformation>.Deserialize(objDiscoveryInformation.ObjectMetadata);
        if (discoveryInfo is null) return discoveryRequestFinishedInfo;

        // EventMetadata is a JSON string nested inside the outer JSON and is parsed separately,
        // with the custom converter supplied through the serializer settings.
        var alibabaEventMetadata = JsonParser<ObjectEventMetadata>.Deserialize(discoveryInfo.EventMetadata, new Newtonsoft.Json.JsonSerializerSettings { Converters = { new ObjectEventMetadataConverter() } });
        if (alibabaEventMetadata is null)
        {
            Log.Error("Unable to start event based discovery because no discovery information has been received. ObjectId: {objectId}", discoveryInfo.ObjectId);
            // An empty string is passed as the path because no path could be read from the
            // metadata.
            await HandleObjectDiscoveryFailed(scanMessage, string.Empty, discoveryInfo.ObjectId, "Failed to deserialize event metadata", cancellationToken).ConfigureAwait(false);
            return discoveryRequestFinishedInfo;
        }

        // The cast sits outside the try block, so a storage message of another type throws
        // InvalidCastException straight to the caller.
        var alibabaStorageMessage = (AlibabaCloudStorageMessage)storageMessage;
        // An empty or whitespace FolderLocation accepts every path; otherwise the match is an
        // ordinal, case-sensitive plain prefix test. With FolderLocation "data/", the path
        // "data/x.csv" passes and "Data/x.csv" is rejected; with "data", "database/x" also passes.
        if (!string.IsNullOrWhiteSpace(alibabaStorageMessage.AlibabaCloudSource.FolderLocation) &&
            !alibabaEventMetadata.ObjectPath.StartsWith(alibabaStorageMessage.AlibabaCloudSource.FolderLocation, StringComparison.Ordinal))
        {
            Log.Debug("Object path is not part of the storage configuration. ObjectId: {objectId}", discoveryInfo.ObjectId);
            await HandleObjectDiscoveryFailed(scanMessage,
                                              alibabaEventMetadata.ObjectPath,
                                              discoveryInfo.ObjectId,
                                              "Object path is not part of the storage configuration",
                                              cancellationToken).ConfigureAwait(false);
            return discoveryRequestFinishedInfo;
        }

        // Only ObjectDiscoveryException is caught below; failures from client creation or
        // retrieval of any other type propagate unhandled.
        try
        {
            OssClient alibabaCloudClient = await _alibabaCloudClientFactory.CreateAlibabaCloudClient(alibabaStorageMessage.AlibabaCloudCredentials)
                                                                           .ConfigureAwait(false);

            // A null result is treated as "folder or empty" and reported as a failure rather than
            // raised.
            OssObjectSummary? alibabaObject = _singleObjectRetriever.GetSingleObject(alibabaCloudClient, alibabaStorageMessage, alibabaEventMetadata.ObjectPath);
            if (alibabaObject is null)
            {
                // The log step is deduplicated through the aggregator, but the failure report
                // after it is sent on every occurrence.
                await LogObjectIsFolderOrEmpty(scanMessage.Id, alibabaEventMetadata.ObjectPath, storageMessage, cancellationToken).ConfigureAwait(false);
                await HandleObjectDiscoveryFailed(scanMessage, alibabaEventMetadata.ObjectPath, discoveryInfo.ObjectId, "Object is folder or empty", cancellationToken)
                   .ConfigureAwait(false);
                return discoveryRequestFinishedInfo;
            }

            // The event's ObjectId is passed through so the handler can tie the result back to
            // that event.
            await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(alibabaObject,
                                                                         alibabaStorageMessage,
                                                                         scanMessage,
                                                                         ObjectDiscoveryType.Discovery,
                                                                         discoveryInfo.ObjectId,
                                                                         cancellationToken)
                                          .ConfigureAwait(false);
        }
        catch (ObjectDiscoveryException e)
        {
            // The template is assembled from the storage and scan templates, with objectPath and
            // objectId as the first placeholders. Because Prepend puts each item at the front,
            // ObjectId is prepended first and ObjectPath last. Storage and scan values [s1, c1]
            // become [path, id, s1, c1], matching placeholder order.
            var storageLogInfo = storageMessage.GetLogInfo();
            var scanLogInfo = scanMessage.GetLogInfo();
            Log.Error(e,
                      $"Exception while processing Alibaba object {{objectPath}} with ID {{objectId}} from storage {storageLogInfo.Template} in RTP scan {scanLogInfo.Template}",
                      storageLogInfo.DataObjects.Concat(scanLogInfo.DataObjects).Prepend(discoveryInfo.ObjectId).Prepend(alibabaEventMetadata.ObjectPath).ToArray());
            // The failure reason carries the exception message so the handler records the cause.
            await HandleObjectDiscoveryFailed(scanMessage,
                                              alibabaEventMetadata.ObjectPath,
                                              discoveryInfo.ObjectId,
                                              $"Exception while processing the object. {e.Message}",
                                              cancellationToken).ConfigureAwait(false);
        }

        // Reached after a successful hand-off or after a handled ObjectDiscoveryException.
        return discoveryRequestFinishedInfo;
    }

    /// <summary>
    /// The aggregator is keyed by scan id plus path. For example, "scan1" and "a/b" give
    /// "scan1a/b", and ShouldLog decides whether a repeat for that key is emitted. The plain-text
    /// message goes to the aggregator, while Serilog receives the structured template.
    /// </summary>
    private async Task LogObjectIsFolderOrEmpty(string scanId, string objectPath, StorageMessage storageMessage, CancellationToken cancellationToken)
    {
        string message = $"Path {objectPath} in storage {storageMessage.Name} is folder or empty.";
        string key = scanId + objectPath;
        if (!await _commonLogAggregator.ShouldLog(key, nameof(LogObjectIsFolderOrEmpty), message, cancellationToken).ConfigureAwait(false)) return;

        var storageLogInfo = storageMessage.GetLogInfo();
        Log.Information(
            $"Path {{objectPath}} in storage {storageLogInfo.Template} is folder or empty.",
            storageLogInfo.DataObjects.Prepend(objectPath).ToArray());
    }

    /// <summary>
    /// Cancellation is checked before reporting, so a cancelled request throws
    /// OperationCanceledException instead of recording a failure. The failure information carries
    /// null in its second slot.
    /// </summary>
    private async Task HandleObjectDiscoveryFailed(ScanMessage scanMessage,
                                                   string objectPath,
                                                   string objectId,
                                                   string reason,
                                                   CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await _objectDiscoveredHandler.HandleObjectDiscoveryFailed(scanMessage,
                                                                   new ObjectDiscoveryFailedInformation(objectPath, null, objectId),
                                                                   ObjectDiscoveryFailedType.Discovery,
                                                                   reason,
                                                                   cancellationToken)
                                      .ConfigureAwait(false);
    }
}
