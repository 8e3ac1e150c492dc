/*
 * Polls an Azure Blob container for real-time scans. It lists objects recursively page by page and
 * logs, through the aggregator, objects modified before the real-time start date. Newer objects
 * whose cooldown has passed go to the discovered handler. Objects modified after the start date
 * whose cooldown has not yet passed are neither logged nor handled in this call. Subfolders from
 * all pages are collected and returned with a Completed state. A failure on one object is logged
 * and skipped; other non-cancellation failures are wrapped in DiscoveryException, and cancellation
 * propagates unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Serilog;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;

namespace jalridex.mdss.discovery.azureblob.service;

internal sealed class PollingRtpDiscovery : IRtpDiscovery
{
    private readonly IAzureBlobClientFactory _azureBlobClientFactory;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
    private readonly ICommonLogAggregator _commonLogAggregator;

    public PollingRtpDiscovery(IAzureBlobClientFactory azureBlobClientFactory,
        IObjectsRetriever objectsRetriever,
        IObjectDiscoveredHandler objectDiscoveredHandler,
        ICommonLogAggregator commonLogAggregator)
    {
        _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage,
        AccountMessage accountMessage,
        ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation,
        WorkflowMessage workflowMessage,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var subFolders = new List<string>();
        // The cast sits outside the try, so a storage message of another type throws
        // InvalidCastException unwrapped.
        var azureBlobStorageMessage = (AzureBlobStorageMessage)storageMessage;
        var azureBlobContainerClient = _azureBlobClientFactory.GetBlobContainerClient(azureBlobStorageMessage.AzureBlobCredentials, azureBlobStorageMessage.AzureBlobSource.Container);
        try
        {
            await foreach (var result in _objectsRetriever.GetObjectsRecursive(azureBlobContainerClient, discoveryInformation, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                cancellationToken.ThrowIfCancellationRequested();

                var (blobItems, folders) = result;

                subFolders.AddRange(folders);

                // Materialized because the page is enumerated twice: once for logging older
                // objects and once for filtering newer ones.
                var blobItemsList = blobItems.ToList();
                await LogOlderNotProcessedObjects(scanMessage, blobItemsList, storageMessage, cancellationToken).ConfigureAwait(false);

                foreach (var blobItem in blobItemsList.Where(o => WasModifiedAfterRtpStartTime(o, scanMessage)))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        // An ObjectDiscoveryException from one object is caught below, so the
                        // remaining objects and pages are still processed.
                        await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(blobItem, azureBlobStorageMessage, scanMessage, ObjectDiscoveryType.Discovery, null, cancellationToken).ConfigureAwait(false);
                    }
                    catch (ObjectDiscoveryException ex)
                    {
                        var (storageInfoTemplate, storageInfoDataObjects) = storageMessage.GetLogInfo();
                        var (scanInfoTemplate, scanInfoDataObjects) = scanMessage.GetLogInfo();
                        var (objectInfoTemplate, objectInfoDataObjects) = blobItem.GetLogInfo();
                        Log.Error(
                            ex,
                            $"Exception while processing Azure Blob object {objectInfoTemplate} from storage {storageInfoTemplate} in RTP scan {scanInfoTemplate}",
                            objectInfoDataObjects.Concat(storageInfoDataObjects).Concat(scanInfoDataObjects).ToArray());
                    }
                }
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Wraps listing and logging failures so the caller logs them as a retrieval failure;
            // OperationCanceledException is excluded and reaches the caller's cancellation branch.
            throw new DiscoveryException($"Exception while discovering storage {storageMessage.Name}", ex);
        }

        // Carries every subfolder collected across all pages.
        return new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Completed), discoveryInformation.GetFolderDetails(), subFolders);
    }
        
    /// <summary>
    /// A blob modified before StartDate fails the first test; a blob at or after it passes only if
    /// DateTimeHelper.CooldownHasPassed accepts the current UTC time, the modification time and 10.
    /// RealTimeScanConfig must be set, or this throws NullReferenceException.
    /// </summary>
    private static bool WasModifiedAfterRtpStartTime(BlobItem blobItem, ScanMessage scanMessage)
    {
        var lastModifiedTime = blobItem.GetLastModifiedTime();
        return lastModifiedTime >= scanMessage.ScanConfig.RealTimeScanConfig!.StartDate &&
               DateTimeHelper.CooldownHasPassed(DateTime.UtcNow, lastModifiedTime, 10);
    }

    /// <summary>
    /// Applies the opposite test to WasModifiedAfterRtpStartTime, strictly before StartDate, so no
    /// object is both logged here and handled.
    /// </summary>
    private async Task LogOlderNotProcessedObjects(ScanMessage scanMessage, IEnumerable<BlobItem> blobItems, StorageMessage storageMessage,
        CancellationToken cancellationToken)
    {
        foreach (var blobItem in blobItems.Where(blobItem => blobItem.GetLastModifiedTime() < scanMessage.ScanConfig.RealTimeScanConfig!.StartDate))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var template = $"Object ({blobItem.Name}, {blobItem.Properties?.ContentLength}) was added before Real Time Processing started on {scanMessage.ScanConfig.RealTimeScanConfig!.StartDate}";
            // Key is the scan id followed directly by the blob name, so the aggregator decides per
            // scan and object whether a message is written.
            var cacheKey = string.Concat(scanMessage.Id, blobItem.Name);
            if (await _commonLogAggregator.ShouldLog(cacheKey, nameof(LogOlderNotProcessedObjects), template, cancellationToken).ConfigureAwait(false))
            {
                // Objects without a content length still go through ShouldLog but produce no log
                // entry.
                if (blobItem.Properties?.ContentLength != null)
                {
                    var (storageInfoTemplate, storageInfoDataObjects) = storageMessage.GetLogInfo();
                    var (objectInfoTemplate, objectInfoDataObjects) = blobItem.GetLogInfo();
                    Log.Information(
                        $"Object {objectInfoTemplate} from storage {storageInfoTemplate} was added before Real Time Processing " +
                        $"started on {{realTimeScanStartDate}}",
                        objectInfoDataObjects.Concat(storageInfoDataObjects).Append(scanMessage.ScanConfig.RealTimeScanConfig!.StartDate).ToArray());
                }
            }
        }
    }
}
