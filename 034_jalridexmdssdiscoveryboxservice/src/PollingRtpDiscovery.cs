/*
 * Runs real-time discovery by polling a Box folder tree. It deserializes Box directory details,
 * gets a user client for that directory's user, resolves the folder ID, and then walks the
 * recursive retriever batch by batch. For each batch it collects sub-folder IDs and refreshes the
 * client. Objects modified before the real-time start date are logged through an aggregator that
 * may suppress the message. Only objects modified at or after that date, and past a cooldown, go
 * to the discovered-object handler. Failures on single objects are logged and skipped; any other
 * failure except cancellation becomes a DiscoveryException.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using Serilog;

namespace jalridex.mdss.discovery.box.service;

internal sealed class PollingRtpDiscovery : IRtpDiscovery
{
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
    /// <summary>
    /// Decides, for each key and message, whether an older-object notice is written.
    /// </summary>
    private readonly ICommonLogAggregator _commonLogAggregator;
    private readonly IDirectoryDiscoveryHelper _directoryDiscoveryHelper;
    private readonly IBoxClientHelper _boxClientHelper;

    public PollingRtpDiscovery(IObjectsRetriever objectsRetriever, IObjectDiscoveredHandler objectDiscoveredHandler,
        ICommonLogAggregator commonLogAggregator, IDirectoryDiscoveryHelper directoryDiscoveryHelper,
        IBoxClientHelper boxClientHelper)
    {
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _objectDiscoveredHandler =
            objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
        _directoryDiscoveryHelper = directoryDiscoveryHelper ??
                                    throw new ArgumentNullException(nameof(directoryDiscoveryHelper));
        _boxClientHelper = boxClientHelper ?? throw new ArgumentNullException(nameof(boxClientHelper));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage,
        AccountMessage accountMessage, ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        BoxDirectoryDetails? boxDirectoryDetails = null;
        // Only DirectoryDiscoveryInformation carries directory details. Any other type leaves the
        // value null and ends in a failed result.
        if (discoveryInformation is DirectoryDiscoveryInformation directoryDiscoveryInformation)
        {
            boxDirectoryDetails =
                DeserializerDataHelper.DeserializeMessage<BoxDirectoryDetails>(directoryDiscoveryInformation
                    .DirectoryDetails);
        }

        if (boxDirectoryDetails is null)
        {
            Log.Error("Failed to start Box storage discovery. Directory details cannot be deserialized.");
            // Returns a failed result with no folder details or sub-folder IDs instead of
            // throwing.
            return new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState(
                DiscoveryRequestFinishedBasicState.Failed));
        }

        // Any other StorageMessage subtype throws InvalidCastException. That exception, like
        // failures in client setup or folder lookup below, is outside the try and so is not
        // wrapped in DiscoveryException.
        var boxStorageMessage = (BoxStorageMessage)storageMessage;
        var (userClient, user) =
            await _boxClientHelper.GetUserClientAndUser(boxStorageMessage, boxDirectoryDetails.UserId,
                cancellationToken);

        var folderId = await _directoryDiscoveryHelper.GetFolderId(userClient, boxStorageMessage, boxDirectoryDetails,
            cancellationToken).ConfigureAwait(false);

        var subFolderIds = new List<string>();
        try
        {
            // Each item holds the files found together with the folder IDs found alongside them,
            // which are accumulated for the result.
            await foreach (var (storageObjects, folderIds) in _objectsRetriever
                               .GetObjectsRecursive(userClient, folderId, user.Id, cancellationToken)
                               .WithCancellation(cancellationToken)
                               .ConfigureAwait(false))
            {
                cancellationToken.ThrowIfCancellationRequested();
                subFolderIds.AddRange(folderIds);
                // The refreshed client is used for this batch's handler calls. The retriever keeps
                // the client it was started with.
                userClient =
                    await _boxClientHelper.RefreshUserClient(boxStorageMessage, user.Id, cancellationToken);
                // Materialized once because the list is enumerated twice: once for the
                // older-object log and once for the date filter.
                var storageObjectsList = storageObjects.ToList();
                await LogOlderNotProcessedObjects(scanMessage, storageObjectsList, storageMessage, cancellationToken)
                    .ConfigureAwait(false);

                // For example, with a start date of 09:00 UTC, an object modified at 08:59 is only
                // logged. One modified at 09:05 is processed only once CooldownHasPassed(now,
                // 09:05, 10) is true; until then it is neither logged nor processed.
                foreach (var storageObject in storageObjectsList.Where(o => WasModifiedAfterRtpStartTime(o, scanMessage)))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(userClient,
                            storageObject,
                            user,
                            scanMessage,
                            boxStorageMessage.BoxStorageSource.FolderPath,
                            ObjectDiscoveryType.Discovery,
                            cancellationToken).ConfigureAwait(false);
                    }
                    catch (ObjectDiscoveryException ex)
                    {
                        // Only ObjectDiscoveryException is caught per object, so the walk moves on
                        // to the next object. Any other exception aborts the whole walk.
                        var storageLog = storageMessage.GetLogInfo();
                        var scanLog = scanMessage.GetLogInfo();
                        var objectLog = storageObject.GetLogInfo();
                        Log.Error(ex,
                            $"Exception while processing Box object {objectLog.Template} from storage {storageLog.Template} in RTP scan {scanLog.Template}",
                            objectLog.DataObjects.Concat(storageLog.DataObjects).Concat(scanLog.DataObjects).ToArray());
                    }
                }
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation passes through unwrapped, so the caller can still tell a cancelled run
            // from a failed one.
            throw new DiscoveryException($"Exception while discovering storage {storageMessage.Name}", ex);
        }

        // Completed state, with the folder details and every sub-folder ID seen across all
        // batches.
        return new DiscoveryRequestFinishedInformation(
            discoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Completed),
            discoveryInformation.GetFolderDetails(), subFolderIds);
    }

    /// <summary>
    /// Objects with a null ModifiedAt are skipped here. WasModifiedAfterRtpStartTime skips them
    /// too, so such objects are neither logged nor processed.
    /// </summary>
    private async Task LogOlderNotProcessedObjects(ScanMessage scanMessage, IEnumerable<BoxFile> storageObjects,
        StorageMessage storageMessage,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var scanId = scanMessage.Id;

        var olderStorageObjects = storageObjects
            .Where(storageObject =>
                storageObject.ModifiedAt is { } modifiedAt &&
                modifiedAt.ToUniversalTime() < scanMessage.ScanConfig.RealTimeScanConfig!.StartDate);

        foreach (var oldStorageObject in olderStorageObjects)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var message =
                $"Object ({oldStorageObject.Name}, {oldStorageObject.Size}) was added before Real Time Processing started on {scanMessage.ScanConfig.RealTimeScanConfig!.StartDate}";
            // The key is the scan ID concatenated with the object name, so same-named objects in
            // different folders of one scan share a key.
            var commonLogKey = scanId + oldStorageObject.Name;
            if (!await _commonLogAggregator.ShouldLog(commonLogKey, nameof(LogOlderNotProcessedObjects), message, cancellationToken)
                    .ConfigureAwait(false))
            {
                continue;
            }

            // Objects with a null Size pass the aggregator check but produce no log entry.
            if (oldStorageObject.Size is not null)
            {
                var storageLog = storageMessage.GetLogInfo();
                var objectLog = oldStorageObject.GetLogInfo();
                Log.Information(
                    $"Object {objectLog.Template} from storage {storageLog.Template} was added before Real Time Processing " +
                    "started on {realTimeScanStartDate}",
                    objectLog.DataObjects.Concat(storageLog.DataObjects)
                        .Append(scanMessage.ScanConfig.RealTimeScanConfig.StartDate).ToArray());
            }
        }
    }

    private static bool WasModifiedAfterRtpStartTime(BoxItem storageObject, ScanMessage scanMessage)
    {
        // A null ModifiedAt becomes DateTime.MinValue, which is always before the start date, so
        // the method returns false.
        var modifiedAtDate = (storageObject.ModifiedAt ?? DateTime.MinValue).ToUniversalTime();
        return modifiedAtDate >= scanMessage.ScanConfig.RealTimeScanConfig!.StartDate && 
               DateTimeHelper.CooldownHasPassed(DateTime.UtcNow, modifiedAtDate, 10);
    }
}
