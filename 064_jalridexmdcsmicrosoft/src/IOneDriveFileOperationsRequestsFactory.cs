using jalridex.mdcs.models;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// Content and name changes of drive items; failures throw StorageDriveItemsRequestException.
/// </summary>
public interface IOneDriveFileOperationsRequestsFactory
{
    /// <summary>The item's content; the caller disposes the stream.</summary>
    IGraphApiRequest<Stream> DownloadFile(string driveId, string driveItemId, StorageCredentials storageCredentials);

    /// <summary>
    /// Writes the content as fileName into the parent folder ("root" when null or empty), replacing
    /// a file of that name.
    /// </summary>
    IGraphApiRequest<DriveItem?> UploadFile(string driveId, string? parentFolderId, string fileName, Stream content, StorageCredentials storageCredentials);

    /// <summary>Creates the folder folderName in the parent folder ("root" when null or empty); fails when the name is taken.</summary>
    IGraphApiRequest<DriveItem?> CreateFolder(string driveId, string? parentFolderId, string folderName, StorageCredentials storageCredentials);

    IGraphApiRequest<bool> DeleteFile(string driveId, string driveItemId, StorageCredentials storageCredentials);

    IGraphApiRequest<DriveItem?> RenameFile(string driveId, string driveItemId, string newFileName, StorageCredentials storageCredentials);
}
