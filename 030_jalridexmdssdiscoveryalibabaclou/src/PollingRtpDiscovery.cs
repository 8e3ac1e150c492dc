/*
 * Scans a storage location in batches from the objects retriever. Objects modified at or after the
 * real-time scan start date, and past the cooldown, go to the discovered-object handler. Objects
 * modified before the start date are only logged, with repeats filtered by the aggregator.
 * Subfolder names from every batch are collected and returned with the folder details. A
 * per-object ObjectDiscoveryException is logged and skipped, while any other non-cancellation
 * failure during the walk ends the scan as DiscoveryException.
 */
using System.Linq;
using Aliyun.OSS;
using jalridex.mdcs.common;
using jalridex.mdss.alibaba;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using Serilog;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class PollingRtpDiscovery : IRtpDiscovery
{
    private readonly IAlibabaCloudClientFactory _alibabaCloudClientFactory;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly ICommonLogAggregator _commonLogAggregator;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;

    /// <summary>
    /// Each dependency is mandatory; a null throws ArgumentNullException immediately.
    /// </summary>
    public PollingRtpDiscovery(IAlibabaCloudClientFactory alibabaCloudClientFactory,
                               IObjectsRetriever objectsRetriever,
                               ICommonLogAggregator commonLogAggregator,
                               IObjectDiscoveredHandler objectDiscoveredHandler)
    {
        _alibabaCloudClientFactory = alibabaCloudClientFactory ?? throw new ArgumentNullException(nameof(alibabaCloudClientFactory));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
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

        var alibabaStorageMessage = (AlibabaCloudStorageMessage)storageMessage;
        // Client creation sits outside the try block, so its exceptions reach the caller unwrapped
        // rather than as DiscoveryException.
        OssClient alibabaCloudClient =
            await _alibabaCloudClientFactory.CreateAlibabaCloudClient(alibabaStorageMessage.AlibabaCloudCredentials).ConfigureAwait(false);

        // This list accumulates subfolder names from all batches, in the order the retriever
        // yields them, and becomes part of the returned information.
        var subFolders = new List<string>();

        try
        {
            foreach ((IEnumerable<OssObjectSummary> alibabaObjects, IEnumerable<string> subFolder) in _objectsRetriever.GetObjectsRecursive(alibabaCloudClient,
                alibabaStorageMessage,
                discoveryInformation,
                cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                subFolders.AddRange(subFolder);

                // Materialised once so the logging pass and the filtering pass below read the same
                // list instead of enumerating the source twice.
                var alibabaObjectSummaries = alibabaObjects.ToList();

                // Older objects are logged before the batch's newer objects are handed off.
                await LogOlderNotProcessedObjects(scanMessage, alibabaObjectSummaries, storageMessage, cancellationToken).ConfigureAwait(false);

                foreach (OssObjectSummary alibabaObject in alibabaObjectSummaries.Where(o => WasModifiedAfterRtpStartTime(o, scanMessage)))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        // No object id is passed here, so the handler's default applies, unlike
                        // the event-driven path.
                        await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(alibabaObject,
                                                                                     alibabaStorageMessage,
                                                                                     scanMessage,
                                                                                     ObjectDiscoveryType.Discovery,
                                                                                     cancellationToken: cancellationToken)
                                                      .ConfigureAwait(false);
                    }
                    catch (ObjectDiscoveryException e)
                    {
                        // Errors for one object are logged with object, storage and scan details,
                        // and the loop moves on to the next object.
                        var storageLogInfo = storageMessage.GetLogInfo();
                        var objectLogInfo = alibabaObject.GetLogInfo();
                        var scanLogInfo = scanMessage.GetLogInfo();
                        Log.Error(e,
                                  $"Exception while processing Alibaba Cloud object {objectLogInfo.Template} from storage {storageLogInfo.Template} in RTP scan {scanLogInfo.Template}",
                                  objectLogInfo.DataObjects.Concat(storageLogInfo.DataObjects).Concat(scanLogInfo.DataObjects).ToArray());
                    }
                }
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            throw new DiscoveryException($"Exception while discovering storage {storageMessage.Name}", e);
        }

        return new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState(),
                                                       discoveryInformation.GetFolderDetails(),
                                                       subFolders);
    }

    /// <summary>
    /// Both conditions must hold. With StartDate 10:00, an object modified at 09:59 fails the first
    /// test and is only logged by LogOlderNotProcessedObjects. One modified at exactly 10:00 passes
    /// the first test but still needs CooldownHasPassed against the current UTC time. An object at
    /// or after the start date that is still inside the cooldown is neither processed nor logged in
    /// this pass.
    /// </summary>
    private static bool WasModifiedAfterRtpStartTime(OssObjectSummary alibabaObjectSummary, ScanMessage scanMessage) =>
        alibabaObjectSummary.LastModified.ToUniversalTime() >= scanMessage.ScanConfig.RealTimeScanConfig.StartDate &&
        DateTimeHelper.CooldownHasPassed(DateTime.UtcNow, alibabaObjectSummary.LastModified.ToUniversalTime());

    private async Task LogOlderNotProcessedObjects(ScanMessage scanMessage,
                                                   IEnumerable<OssObjectSummary> alibabaObjects,
                                                   StorageMessage storageMessage,
                                                   CancellationToken cancellationToken)
    {
        // A strict less-than, the exact complement of the >= test in WasModifiedAfterRtpStartTime,
        // so no object matches both.
        var olderObjects = alibabaObjects.Where(alibabaObject => alibabaObject.LastModified.ToUniversalTime() <
                                                                 scanMessage.ScanConfig.RealTimeScanConfig.StartDate);
        foreach (OssObjectSummary alibabaObject in olderObjects)
        {
            cancellationToken.ThrowIfCancellationRequested();

            string message =
                $"Object ({alibabaObject.Key}, {alibabaObject.Size}) was added before Real Time Processing started on {scanMessage.ScanConfig.RealTimeScanConfig.StartDate}";
            // The key joins scan id and object key, so the aggregator judges repeats per object
            // within a scan across polling passes.
            string key = scanMessage.Id + alibabaObject.Key;
            if (!await _commonLogAggregator.ShouldLog(key, nameof(LogOlderNotProcessedObjects), message, cancellationToken).ConfigureAwait(false)) continue;

            var objectLogInfo = alibabaObject.GetLogInfo();
            var storageLogInfo = storageMessage.GetLogInfo();
            // The object and storage templates come first and the realTimeScanStartDate
            // placeholder last, so StartDate is appended after their values to keep the arguments
            // aligned.
            Log.Information(
                $"Object {objectLogInfo.Template} from storage {storageLogInfo.Template} was added before Real Time Processing " +
                "started on {realTimeScanStartDate}",
                objectLogInfo.DataObjects.Concat(storageLogInfo.DataObjects).Append(scanMessage.ScanConfig.RealTimeScanConfig.StartDate)
                             .ToArray());
        }
    }
}
