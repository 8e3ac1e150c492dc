/*
 * Contracts for OneDrive discovery over Microsoft Graph drive items: reporting an item's outcome
 * with its owner, building object information, resolving an owner, running storage discovery,
 * listing a folder's files and subfolders page by page, and fetching one item by id.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using Microsoft.Graph.Models;

namespace jalridex.mdss.discovery.onedrive.service;

internal interface IObjectDiscoveredHandler
{
    /// <summary>
    /// Success takes the drive item with its resolved owner instead of a storage message. The
    /// cancellation token comes before the optional objectId.
    /// </summary>
    Task HandleObjectDiscoveryFinished(DriveItem discoveredObject, ObjectOwnerInformation owner, ScanMessage scanMessage,
        ObjectDiscoveryType objectDiscoveryType, CancellationToken cancellationToken = default, string? objectId = null);

    Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation,
        ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason, CancellationToken cancellationToken = default);
}

internal interface IObjectEntryHandler
{
    /// <summary>
    /// The owner is stored with the item in the scan's object information.
    /// </summary>
    ObjectInformation CreateObjectInformation(DriveItem storageObject, ObjectOwnerInformation owner, string scanId, string? objectId = null);
}

internal interface IObjectOwnerHelper
{
    /// <summary>
    /// Resolves an owner from its id and OData type; the result is null when no owner is found.
    /// </summary>
    Task<ObjectOwnerInformation?> GetObjectOwner(string ownerId, string oDataType, OneDriveStorageMessage oneDriveStorageMessage,
        CancellationToken cancellationToken);
}

internal interface IStorageDiscoveryHandler
{
    /// <summary>
    /// Runs discovery for a whole OneDrive storage and returns the finished-request information.
    /// </summary>
    Task<DiscoveryRequestFinishedInformation> HandleStorageDiscoveryInformation(OneDriveStorageMessage storageMessage,
        CancellationToken cancellationToken = default);
}

internal interface IObjectsRetriever
{
    /// <summary>
    /// The files and the sub-folders of one folder of a drive, a page at a time.
    /// </summary>
    IAsyncEnumerable<(IEnumerable<DriveItem> Files, IEnumerable<DriveItem> Folders)> GetFolderItems(OneDriveStorageMessage storageMessage,
        OneDriveDirectoryDetails directoryDetails, CancellationToken cancellationToken = default);
}

internal interface ISingleObjectRetriever
{
    /// <summary>
    /// Takes the item id first and the drive id second; the two are both strings, so swapping them
    /// still compiles.
    /// </summary>
    Task<DriveItem?> GetSingleObject(OneDriveStorageMessage storageMessage, string driveItemId, string driveId,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Download request of a OneDrive object: the drive and item ids are in its storage metadata.
/// </summary>
internal sealed class OneDriveObjectDownloadMetadata : ObjectDownloadMetadata
{
    /// <summary>
    /// Nullable, so a download request may carry no storage metadata.
    /// </summary>
    public string? ObjectStorageMetadata { get; init; }
}
