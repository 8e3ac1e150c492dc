/*
 * StartDiscovery parses the folder request, resolves the drive owner once, then streams the
 * folder's pages from the retriever. Each file that passes the workflow filters goes to the
 * discovered-object handler. Each sub-folder is serialized into a new directory-details string and
 * collected for the result. The caller receives those strings as the next requests, so the tree is
 * walked one level per request rather than recursively here. A failure on one file is logged and
 * skipped; any other failure aborts the folder as a DiscoveryException.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using Serilog;

namespace jalridex.mdss.discovery.onedrive.service;

/// <summary>
/// Discovers one folder of a drive (the folder request carries a OneDriveDirectoryDetails): each file is published,
/// each sub-folder comes back as a folder request of its own.
/// </summary>
internal sealed class RegularDiscovery(IObjectsRetriever objectsRetriever, IObjectDiscoveredHandler objectDiscoveredHandler,
    IObjectOwnerHelper objectOwnerHelper, IObjectEntryHandler objectEntryHandler) : IDiscovery
{
    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage,
        ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The cast sits outside the try, so another storage type throws InvalidCastException
        // unwrapped.
        var oneDriveStorageMessage = (OneDriveStorageMessage)storageMessage;
        var directory = discoveryInformation is DirectoryDiscoveryInformation directoryInformation
            ? JsonParser<OneDriveDirectoryDetails>.Deserialize(directoryInformation.DirectoryDetails)
            : null;
        // A non-directory request, or details that fail to parse, finishes at once with no
        // sub-folders.
        if (directory is null)
        {
            return new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState(), DiscoveryInformationHelper.GetFolderDetails(discoveryInformation));
        }

        var subFolders = new List<string>();
        try
        {
            // A null owner throws DiscoveryException, which the catch filter below lets through
            // without wrapping.
            var owner = await objectOwnerHelper.GetObjectOwner(directory.OwnerId, directory.ODataType, oneDriveStorageMessage, cancellationToken).ConfigureAwait(false)
                        ?? throw new DiscoveryException($"Owner {directory.OwnerId} of drive {directory.DriveId} not found", new ArgumentException(directory.OwnerId));
            await foreach (var (files, folders) in objectsRetriever.GetFolderItems(oneDriveStorageMessage, directory, cancellationToken).ConfigureAwait(false))
            {
                // If serialization returns null, the entry becomes an empty string rather than
                // being dropped.
                subFolders.AddRange(folders.Select(f => JsonParser<OneDriveDirectoryDetails>.Serialize(
                    new OneDriveDirectoryDetails(directory.DriveId, directory.OwnerId, f.Id!, directory.ODataType)) ?? string.Empty));
                foreach (var file in files)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Objects outside the workflow's size and date filters are not reported.
                    if (Filtering.ShouldSkipObjectBecauseOfFilters(objectEntryHandler.CreateObjectInformation(file, owner, scanMessage.Id), workflowMessage.Filters))
                        continue;
                    try
                    {
                        await objectDiscoveredHandler.HandleObjectDiscoveryFinished(file, owner, scanMessage, ObjectDiscoveryType.Discovery, cancellationToken).ConfigureAwait(false);
                    }
                    catch (ObjectDiscoveryException e)
                    {
                        var storageLog = storageMessage.GetLogInfo();
                        var objectLog = file.GetLogInfo();
                        Log.Error(e, $"Exception while processing OneDrive object {objectLog.Template} from storage {storageLog.Template}",
                            objectLog.DataObjects.Concat(storageLog.DataObjects).ToArray());
                    }
                }
            }
        }
        catch (Exception e) when (e is not OperationCanceledException and not DiscoveryException)
        {
            // Cancellation and DiscoveryException pass through as they are. Everything else,
            // including errors from the owner lookup, paging or filtering, is wrapped with the
            // storage name.
            throw new DiscoveryException("Exception while discovering storage " + storageMessage.Name, e);
        }

        return new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState(),
            DiscoveryInformationHelper.GetFolderDetails(discoveryInformation), subFolders);
    }
}
