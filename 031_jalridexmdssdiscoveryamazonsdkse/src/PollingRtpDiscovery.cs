/*
 * Runs one polling pass of real-time discovery over a single folder level of an Amazon S3 storage.
 * It builds an S3 client, consumes pages from IObjectsRetriever, collects the subfolder prefixes
 * for the result, and hands each object that is new and settled to IObjectDiscoveredHandler.
 * Objects older than the scan's start are skipped, and their log lines go through
 * ICommonLogAggregator under a key made of the scan id and the object key. Subfolders are not
 * walked here; they are returned to the caller.
 */
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using Serilog;

namespace jalridex.mdss.discovery.amazonsdk.service;

/// <summary>
/// Real-time discovery by polling: lists the folder and reports the objects modified after the
/// real-time scan started (and quiet for the cooldown); older objects are only logged, once.
/// </summary>
internal sealed class PollingRtpDiscovery(
    IAmazonClientFactory amazonClientFactory,
    IObjectsRetriever objectsRetriever,
    IObjectDiscoveredHandler objectDiscoveredHandler,
    ICommonLogAggregator commonLogAggregator) : IRtpDiscovery
{
    public async Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage, AccountMessage accountMessage,
        ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var subFolders = new List<string>();
        // The cast throws for any storage that is not an Amazon SDK storage. It sits outside the
        // try block, so that exception is not wrapped in DiscoveryException.
        var amazonStorageMessage = (AmazonSdkStorageMessage)storageMessage;
        // The null-forgiving access requires a real-time scan config. If the config is absent, the
        // failure also happens before the try block.
        var startDate = scanMessage.ScanConfig.RealTimeScanConfig!.StartDate;
        // The client is disposed when the method returns, which is only after every page has been
        // consumed.
        using var amazonClient = amazonClientFactory.CreateAmazonS3Client(amazonStorageMessage.AmazonSdkCredentials, cancellationToken);
        try
        {
            await foreach (var (objects, folders) in objectsRetriever.GetObjectsRecursive(amazonClient, amazonStorageMessage, discoveryInformation, cancellationToken)
                               .WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Subfolder prefixes are only collected here and returned in the result, so each
                // one can be discovered by its own request.
                subFolders.AddRange(folders);

                foreach (var s3Object in objects)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // LastModified is converted to UTC so the comparison with startDate is made in
                    // UTC.
                    var lastModified = s3Object.LastModified.ToUniversalTime();
                    // Example: with a start date of 10:00 UTC, an object modified at 09:59 is
                    // logged and skipped, while one modified at 10:05 goes on to the cooldown
                    // check.
                    if (lastModified < startDate)
                    {
                        await LogOlderNotProcessedObject(scanMessage.Id, s3Object, storageMessage, startDate, cancellationToken).ConfigureAwait(false);
                        continue;
                    }

                    // Objects still inside the cooldown of 10 passed to CooldownHasPassed are
                    // skipped without a log line and are left for a later pass.
                    if (!DateTimeHelper.CooldownHasPassed(DateTime.UtcNow, lastModified, 10))
                    {
                        continue;
                    }

                    // Only ObjectDiscoveryException is caught for each object, so one failing
                    // object is logged and the rest of the page continues; any other exception
                    // ends the whole pass.
                    try
                    {
                        await objectDiscoveredHandler.HandleObjectDiscoveryFinished(s3Object, amazonStorageMessage, scanMessage, ObjectDiscoveryType.Discovery, null, cancellationToken).ConfigureAwait(false);
                    }
                    catch (ObjectDiscoveryException ex)
                    {
                        var (storageInfoTemplate, storageInfoDataObjects) = storageMessage.GetLogInfo();
                        var (scanInfoTemplate, scanInfoDataObjects) = scanMessage.GetLogInfo();
                        var (objectInfoTemplate, objectInfoDataObjects) = s3Object.GetLogInfo();
                        // The templates appear in the order object, storage, scan, and the data
                        // objects are concatenated in that same order so the placeholders line up.
                        Log.Error(ex, $"Exception while processing Amazon SDK object {objectInfoTemplate} from storage {storageInfoTemplate} in RTP scan {scanInfoTemplate}",
                            objectInfoDataObjects.Concat(storageInfoDataObjects).Concat(scanInfoDataObjects).ToArray());
                    }
                }
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Every exception except cancellation is wrapped with the storage name; cancellation
            // passes through unchanged.
            throw new DiscoveryException($"Exception while discovering storage {storageMessage.Name}", ex);
        }

        // The finished state and folder details come from discoveryInformation, and the subfolders
        // collected over all pages are added to them.
        return new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState(), discoveryInformation.GetFolderDetails(), subFolders);
    }

    private async Task LogOlderNotProcessedObject(string scanId, S3Object s3Object, StorageMessage storageMessage, DateTime startDate,
        CancellationToken cancellationToken)
    {
        // This text is passed only to the aggregator. The message that is actually logged is built
        // separately below with structured placeholders.
        var template = $"Object ({s3Object.Key}, {s3Object.Size}) was added before Real Time Processing started on {startDate}";
        // The key joins the scan id and the object key, so the same object is tracked separately
        // in each scan.
        if (await commonLogAggregator.ShouldLog(string.Concat(scanId, s3Object.Key), nameof(LogOlderNotProcessedObject), template, cancellationToken).ConfigureAwait(false))
        {
            var (storageInfoTemplate, storageInfoDataObjects) = storageMessage.GetLogInfo();
            var (objectInfoTemplate, objectInfoDataObjects) = s3Object.GetLogInfo();
            // The doubled braces keep {realTimeScanStartDate} as a Serilog placeholder, which is
            // filled by the startDate appended as the last data object.
            Log.Information($"Object {objectInfoTemplate} from storage {storageInfoTemplate} was added before Real Time Processing started on {{realTimeScanStartDate}}",
                objectInfoDataObjects.Concat(storageInfoDataObjects).Append(startDate).ToArray());
        }
    }
}
