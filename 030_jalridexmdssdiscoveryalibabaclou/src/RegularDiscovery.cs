/*
 * Runs an instant or scheduled listing of an Alibaba Cloud storage. It builds a client from the
 * credentials, walks the pages yielded by the objects retriever and collects the subfolders each
 * page reports. It skips objects excluded by the workflow filters and hands each remaining object
 * to the discovered handler. A failure on one object is logged and the walk continues. Any other
 * failure except cancellation aborts the walk as a DiscoveryException wrapping the cause. The
 * result carries the finished state, the folder details and every subfolder collected.
 */
using jalridex.mdcs.common;
using jalridex.mdss.alibaba;
using jalridex.mdss.discovery.alibabacloud.service;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class RegularDiscovery(
    IAlibabaCloudClientFactory alibabaCloudClientFactory,
    IObjectsRetriever objectsRetriever,
    IObjectDiscoveredHandler objectDiscoveredHandler,
    IObjectEntryHandler objectEntryHandler)
    : IDiscovery
{
    private readonly IAlibabaCloudClientFactory _alibabaCloudClientFactory = alibabaCloudClientFactory ?? throw new ArgumentNullException(nameof(alibabaCloudClientFactory));
    private readonly IObjectsRetriever _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The cast throws InvalidCastException for any other StorageMessage subtype.
        var alibabaStorageMessage = (AlibabaCloudStorageMessage)storageMessage;

        var alibabaCloudClient = await _alibabaCloudClientFactory.CreateAlibabaCloudClient(alibabaStorageMessage.AlibabaCloudCredentials)
            .ConfigureAwait(false);

        // Accumulates subfolders across all pages so the result can return them together after the
        // walk.
        var subFolders = new List<string>();

        try
        {
            // Each item is a pair of object summaries and subfolder names; cancellation is checked
            // once per page and again per object.
            foreach (var (objectSummaries, subFoldersFromScan) in _objectsRetriever.GetObjectsRecursive(alibabaCloudClient, alibabaStorageMessage, discoveryInformation, cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                subFolders.AddRange(subFoldersFromScan);

                foreach (var alibabaObject in objectSummaries)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Objects outside the workflow's size and date filters are not reported.
                    if (Filtering.ShouldSkipObjectBecauseOfFilters(objectEntryHandler.CreateObjectInformation(alibabaObject, scanMessage.Id), workflowMessage.Filters))
                        continue;

                    try
                    {
                        // Unlike Rediscovery, no object id is passed and the type is always
                        // Discovery.
                        await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(alibabaObject, alibabaStorageMessage, scanMessage, ObjectDiscoveryType.Discovery, cancellationToken: cancellationToken).ConfigureAwait(false);
                    }
                    catch (ObjectDiscoveryException e)
                    {
                        // Log data is built only on failure, so successful objects pay nothing for
                        // it.
                        var storageLogData = storageMessage.GetLogInfo();
                        var objectLogData = alibabaObject.GetLogInfo();
                        var scanLogInfo = scanMessage.GetLogInfo();

                        Log.Error(e, $"Exception while processing Alibaba Cloud object {objectLogData.Template} from storage {storageLogData.Template} of scan {scanLogInfo.Template}",
                            [.. objectLogData.DataObjects, .. storageLogData.DataObjects, .. scanLogInfo.DataObjects]);
                        continue;
                    }
                }
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException pass unwrapped, so a cancelled scan
            // surfaces as cancellation while retriever, client or filter errors become
            // DiscoveryException.
            throw new DiscoveryException($"Exception while discovering storage {storageMessage.Name}", e);
        }

        // Subfolders are returned only when the whole walk succeeds; an aborted walk returns none
        // of them.
        return new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState(), discoveryInformation.GetFolderDetails()!, subFolders);
    }
}
