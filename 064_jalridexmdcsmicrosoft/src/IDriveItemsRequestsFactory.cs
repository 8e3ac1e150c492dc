using jalridex.mdcs.models;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// Drive item look-ups; failures throw StorageDriveItemsRequestException.
/// </summary>
public interface IDriveItemsRequestsFactory
{
    /// <summary>Null when there is no such item.</summary>
    IGraphApiRequest<DriveItem?> GetFileByDriveAndItemId(string driveId, string driveItemId, StorageCredentials storageCredentials);
    IGraphApiRequest<DriveItem?> GetFileByDriveAndItemId(string driveId, string driveItemId, string serializedCredentials);

    /// <summary>The file at a path relative to the drive root; null when there is none or it is a folder.</summary>
    IGraphApiRequest<DriveItem?> GetFileFromRoot(string driveId, string filePath, StorageCredentials storageCredentials);

    /// <summary>The folder at a path relative to the drive root; null when there is none or it is a file.</summary>
    IGraphApiRequest<DriveItem?> GetFolderFromRoot(string driveId, string folderPath, StorageCredentials storageCredentials);

    /// <summary>Every file of the drive, its folders walked from the root, one page of files at a time.</summary>
    IGraphApiPagedRequest<DriveItem> GetFilesFromDrive(string driveId, StorageCredentials storageCredentials);
}
