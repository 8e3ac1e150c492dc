/*
 * Runs full Box discovery with no date cutoff. It deserializes directory details, gets the user
 * client and resolves the folder ID, then walks the recursive retriever batch by batch, refreshing
 * the client and collecting sub-folder IDs. Every file that passes the workflow filters goes to
 * the discovered-object handler. A failure on one object is logged and skipped, while any other
 * failure except cancellation becomes a DiscoveryException. The result carries all collected
 * sub-folder IDs.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdss.discovery;
using Serilog;

namespace jalridex.mdss.discovery.box.service;

internal sealed class RegularDiscovery : IDiscovery
{
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
    private readonly IDirectoryDiscoveryHelper _directoryDiscoveryHelper;
    private readonly IBoxClientHelper _boxClientHelper;
    /// <summary>
    /// Used only to build the object information that the filter check reads.
    /// </summary>
    private readonly IObjectEntryHandler _objectEntryHandler;

    public RegularDiscovery(IObjectsRetriever objectsRetriever, IObjectDiscoveredHandler objectDiscoveredHandler,
        IDirectoryDiscoveryHelper directoryDiscoveryHelper, IBoxClientHelper boxClientHelper, IObjectEntryHandler objectEntryHandler)
    {
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _objectDiscoveredHandler =
            objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        _directoryDiscoveryHelper = directoryDiscoveryHelper ??
                                    throw new ArgumentNullException(nameof(directoryDiscoveryHelper));
        _boxClientHelper = boxClientHelper ?? throw new ArgumentNullException(nameof(boxClientHelper));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage,
        AccountMessage accountMessage, ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        BoxDirectoryDetails? boxDirectoryDetails = null;
        // Any discovery information that is not DirectoryDiscoveryInformation leaves this null and
        // yields a failed result.
        if (discoveryInformation is DirectoryDiscoveryInformation directoryDiscoveryInformation)
        {
            boxDirectoryDetails =
                DeserializerDataHelper.DeserializeMessage<BoxDirectoryDetails>(directoryDiscoveryInformation
                    .DirectoryDetails);
        }

        if (boxDirectoryDetails is null)
        {
            Log.Error("Failed to start Box storage discovery. Directory details cannot be deserialized.");
            return new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState(
                DiscoveryRequestFinishedBasicState.Failed));
        }

        // A non-Box storage message throws InvalidCastException here, before the try, so it is not
        // wrapped.
        var boxStorageMessage = (BoxStorageMessage)storageMessage;
        var (userClient, user) =
            await _boxClientHelper.GetUserClientAndUser(boxStorageMessage, boxDirectoryDetails.UserId,
                cancellationToken);

        var folderId = await _directoryDiscoveryHelper.GetFolderId(userClient, boxStorageMessage, boxDirectoryDetails,
            cancellationToken).ConfigureAwait(false);

        var subFolderIds = new List<string>();
        try
        {
            await foreach (var (storageObjects, storageFolderIds) in _objectsRetriever
                               .GetObjectsRecursive(userClient, folderId, user.Id, cancellationToken)
                               .WithCancellation(cancellationToken)
                               .ConfigureAwait(false))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The refreshed client serves this batch's handler calls, while the retriever
                // keeps its original client.
                userClient =
                    await _boxClientHelper.RefreshUserClient(boxStorageMessage, user.Id, cancellationToken);

                subFolderIds.AddRange(storageFolderIds);

                // Object information is built for every object only to evaluate the filters. A
                // skipped object never reaches the handler or its catch block.
                foreach (var storageObject in storageObjects)
                {
                    // Objects outside the workflow's size and date filters are not reported.
                    if (Filtering.ShouldSkipObjectBecauseOfFilters(_objectEntryHandler.CreateObjectInformation(storageObject, user, scanMessage.Id, boxStorageMessage.BoxStorageSource.FolderPath), workflowMessage.Filters))
                        continue;
                    try
                    {
                        await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(userClient!,
                            storageObject,
                            user,
                            scanMessage,
                            boxStorageMessage.BoxStorageSource.FolderPath,
                            ObjectDiscoveryType.Discovery,
                            cancellationToken).ConfigureAwait(false);
                    }
                    catch (ObjectDiscoveryException ex)
                    {
                        // The log entry fills the placeholders in object, storage, scan order, and
                        // the loop moves on to the next object.
                        var storageLog = storageMessage.GetLogInfo();
                        var scanLog = scanMessage.GetLogInfo();
                        var objectLog = storageObject.GetLogInfo();
                        Log.Error(ex,
                            $"Exception while processing Box object {objectLog.Template} from storage {storageLog.Template} of scan {scanLog.Template}",
                            objectLog.DataObjects.Concat(storageLog.DataObjects).Concat(scanLog.DataObjects).ToArray());
                    }
                }
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is excluded from wrapping and reaches the caller as is.
            throw new DiscoveryException($"Exception while discovering storage {storageMessage.Name}", ex);
        }

        // Completed state, with the folder details and all sub-folder IDs gathered across batches.
        return new DiscoveryRequestFinishedInformation(
            discoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Completed),
            discoveryInformation.GetFolderDetails(), subFolderIds);
    }
}
