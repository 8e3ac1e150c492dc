/*
 * Carries out storage operations on OneDrive drives through Microsoft Graph request factories:
 * downloading an object's stream, uploading into a drive folder, renaming, deleting and pruning
 * empty folders. Each operation first resolves Graph credentials from the storage combined with
 * the account. Rename and delete also deserialize the object's stored metadata to find its drive
 * and item ids. Failures are rewrapped into the operation's own exception type with the original
 * as the inner exception, while OperationCanceledException always passes through unchanged. Upload
 * returns serialized metadata of the same shape that rename and delete later read back.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;
using jalridex.mdss.downloader;
using Microsoft.Graph.Models;

namespace jalridex.mdss.remediations.onedrive.service
{
    /// <summary>
    /// The storage operations on OneDrive (and SharePoint drives) through Microsoft Graph.
    /// </summary>
    internal sealed class OneDriveObjectOperationsService(
        IOneDriveFileOperationsRequestsFactory fileOperationsRequestsFactory,
        IDriveRequestsFactory driveRequestsFactory,
        IDriveItemsRequestsFactory driveItemsRequestsFactory,
        IObjectDownloaderFactory objectDownloaderFactory,
        IStreamHelper streamHelper) : IObjectOperationsService
    {
        /// <summary>
        /// These constants are used only to choose which drive list to query for an owner. Incoming
        /// type strings are normalized to a single leading '#' before they are compared.
        /// </summary>
        private const string UserODataType = "#microsoft.graph.user";
        private const string GroupODataType = "#microsoft.graph.group";

        public async Task<Stream> GetStream(DownloadObjectInformation downloadObjectInformation, string objectName, string storageId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The downloader is chosen from the download information itself, and the stream
                // helper then turns its content data into a stream.
                var contentData = await objectDownloaderFactory.CreateObjectDownloader(downloadObjectInformation)
                    .DownloadObject(downloadObjectInformation, cancellationToken).ConfigureAwait(false);
                return await streamHelper.CreateFromContentData(contentData, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Any failure other than cancellation, including one from the stream helper,
                // becomes ObjectDownloadException, which is the type the download handler catches.
                throw new ObjectDownloadException($"Failed to download object {objectName} for storage {storageId}", e);
            }
        }

        public async Task<UploadObjectResult> Upload(ObjectUploadInformation objectUploadInformation, CancellationToken cancellationToken = default)
        {
            // The cast sits outside the try block, so a non-OneDrive upload description throws
            // InvalidCastException without being wrapped.
            var information = (OneDriveObjectUploadInformation)objectUploadInformation;
            try
            {
                var credentials = Credentials(information.OneDriveStorage, information.Account);
                var uploadInfo = information.UploadInfo;
                // A preset drive id skips the owner lookup; otherwise the owner's first drive is
                // used.
                var driveId = uploadInfo.DriveId ?? await OwnerDriveId(uploadInfo, credentials, cancellationToken).ConfigureAwait(false);
                // A preset parent folder id skips the folder walk. Otherwise the folder path is
                // walked and created, and a null or empty path leaves the parent id null.
                var parentFolderId = uploadInfo.ParentFolderId ?? await EnsureFolder(driveId, uploadInfo.ParentFolderPath, credentials, cancellationToken).ConfigureAwait(false);
                // A null item from Graph throws ObjectUploadException, and the catch filter lets
                // that exception through without nesting it.
                var item = await fileOperationsRequestsFactory.UploadFile(driveId, parentFolderId, information.ObjectName, information.UploadStream, credentials)
                    .Execute(cancellationToken).ConfigureAwait(false)
                    ?? throw new ObjectUploadException($"Graph returned no item for {information.ObjectName}");

                var owner = new ObjectOwnerInformation(uploadInfo.OwnerId, null, null, null, uploadInfo.ODataType);
                // The parent id prefers the one Graph reports and falls back to the requested
                // folder id, which can itself be null.
                var metadata = new OneDriveObjectStorageMetadata(owner, driveId, item.Id, item.ParentReference?.Id ?? uploadInfo.ParentFolderId);
                // The version is the ETag, or the CTag when there is no ETag. The modification
                // time falls back to the current UTC time when Graph omits it.
                return new UploadObjectResult(item.ETag ?? item.CTag, ItemPath(item), item.LastModifiedDateTime?.UtcDateTime ?? DateTime.UtcNow,
                    JsonParser<OneDriveObjectStorageMetadata>.Serialize(metadata));
            }
            catch (Exception e) when (e is not OperationCanceledException and not ObjectUploadException)
            {
                throw new ObjectUploadException($"Failed to upload object {information.ObjectName}", e);
            }
        }

        public async Task<RenameObjectResult> Rename(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, string newObjectName,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // Metadata is parsed before credentials, so missing or unparsable metadata fails
                // first. Both failures are rewrapped as ObjectRenameException.
                var metadata = Metadata(objectMessage);
                var credentials = Credentials(OneDriveStorageMessage.From(storage, accountMessage), accountMessage);
                var item = await fileOperationsRequestsFactory.RenameFile(metadata.DriveId, await ItemId(metadata, objectMessage, credentials, cancellationToken).ConfigureAwait(false),
                        newObjectName, credentials)
                    .Execute(cancellationToken).ConfigureAwait(false);
                // A null item from Graph is tolerated here: the tag is null, the path is built
                // from empty strings, and the time is the current UTC time.
                return new RenameObjectResult(item?.ETag, ItemPath(item), item?.LastModifiedDateTime?.UtcDateTime ?? DateTime.UtcNow);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectRenameException($"Failed to rename object {objectMessage.Name} to {newObjectName}", e);
            }
        }

        public async Task Delete(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, CancellationToken cancellationToken = default)
        {
            try
            {
                var metadata = Metadata(objectMessage);
                var credentials = Credentials(OneDriveStorageMessage.From(storage, accountMessage), accountMessage);
                // The item id is resolved before the delete because the stored id may not match
                // the object's current name.
                await fileOperationsRequestsFactory.DeleteFile(metadata.DriveId, await ItemId(metadata, objectMessage, credentials, cancellationToken).ConfigureAwait(false), credentials)
                    .Execute(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectDeleteException($"Failed to delete object {objectMessage.Name}", e);
            }
        }

        /// <summary>
        /// Each listed folder is as discovery gives it, {"DriveId","OwnerId","FolderId","ODataType"}: a folder item with no children
        /// is deleted (Graph would delete a full one with its contents); the deleted ones are answered.
        /// </summary>
        public async Task<IEnumerable<string>> DeleteEmptyFolders(FolderDeleteInformation folderDeleteInformation, CancellationToken cancellationToken = default)
        {
            // Credentials are resolved outside any try, so a failure there propagates unwrapped. A
            // Graph error on any folder also propagates and ends the loop, and folders deleted
            // before it are not returned.
            var credentials = Credentials(OneDriveStorageMessage.From(folderDeleteInformation.Storage, folderDeleteInformation.Account), folderDeleteInformation.Account);
            var deleted = new List<string>();
            foreach (var folder in folderDeleteInformation.FolderPaths)
            {
                // The record below declares only DriveId and FolderId, so those are the only
                // values used from each entry.
                var details = JsonParser<OneDriveFolderDetails>.Deserialize(folder);
                var item = await driveItemsRequestsFactory.GetFileByDriveAndItemId(details.DriveId, details.FolderId, credentials).Execute(cancellationToken).ConfigureAwait(false);
                // Because of the null-conditional chain, a missing item, a non-folder item or an
                // unknown child count all skip the folder. Only an explicit ChildCount of 0
                // passes: 3 skips, null skips, 0 deletes.
                if (item?.Folder?.ChildCount != 0) continue;
                await fileOperationsRequestsFactory.DeleteFile(details.DriveId, details.FolderId, credentials).Execute(cancellationToken).ConfigureAwait(false);
                // The original JSON string is reported, so callers receive entries in the same
                // form they sent.
                deleted.Add(folder);
            }
            return deleted;
        }

        private sealed record OneDriveFolderDetails(string DriveId, string FolderId);

        private async Task<string> OwnerDriveId(OneDriveUploadInfo uploadInfo, StorageCredentials credentials, CancellationToken cancellationToken)
        {
            // The type is normalized to exactly one leading '#', so "microsoft.graph.group" and
            // "#microsoft.graph.group" both match the group case. A null type becomes "#" and,
            // like any unknown type, falls through to the sites drives.
            var request = ("#" + uploadInfo.ODataType?.TrimStart('#')) switch
            {
                GroupODataType => driveRequestsFactory.GetGroupDrives(uploadInfo.OwnerId, credentials),
                UserODataType => driveRequestsFactory.GetUserDrives(uploadInfo.OwnerId, credentials),
                _ => driveRequestsFactory.GetSitesDrives(uploadInfo.OwnerId, credentials)
            };
            // Only the first drive returned is used, and an empty list throws
            // ObjectUploadException.
            return (await request.Execute(cancellationToken).ConfigureAwait(false)).FirstOrDefault()?.Id
                   ?? throw new ObjectUploadException($"No drive found for owner {uploadInfo.OwnerId}");
        }

        /// <summary>
        /// Walks the folder path from the drive's root, creating each folder that is not there yet; null (the root) for no path.
        /// </summary>
        private async Task<string> EnsureFolder(string driveId, string folderPath, StorageCredentials credentials, CancellationToken cancellationToken)
        {
            string folderId = null;
            // Empty segments are dropped, so "a//b/" yields "a" and then "b". A null or empty path
            // never enters the loop and returns null.
            var names = (folderPath ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < names.Length; i++)
            {
                // Each step looks up the cumulative path from the root, for example "a" and then
                // "a/b". A missing folder is created under the id found in the previous step,
                // which is null for the first segment.
                var path = string.Join('/', names[..(i + 1)]);
                folderId = (await driveItemsRequestsFactory.GetFolderFromRoot(driveId, path, credentials).Execute(cancellationToken).ConfigureAwait(false))?.Id
                           ?? (await fileOperationsRequestsFactory.CreateFolder(driveId, folderId, names[i], credentials).Execute(cancellationToken).ConfigureAwait(false))?.Id
                           ?? throw new ObjectUploadException($"Folder {path} was not created");
            }

            return folderId;
        }

        /// <summary>
        /// Rollback and revert name an object by its path while its metadata keeps the original's item id: that id holds
        /// while its item still bears the object's name, else the item at the object's path is meant.
        /// </summary>
        private async Task<string> ItemId(OneDriveObjectStorageMetadata metadata, ObjectMessage objectMessage, StorageCredentials credentials,
            CancellationToken cancellationToken)
        {
            var item = await driveItemsRequestsFactory.GetFileByDriveAndItemId(metadata.DriveId, metadata.DriveItemId, credentials).Execute(cancellationToken).ConfigureAwait(false);
            // The stored id is kept when its item still has the object's name, or when the object
            // has no path to fall back on.
            if (item?.Name == objectMessage.Name || string.IsNullOrEmpty(objectMessage.Path)) return metadata.DriveItemId;
            // Otherwise the item at the object's path is looked up, and if that lookup finds
            // nothing, the stored id is returned anyway.
            return (await driveItemsRequestsFactory.GetFileFromRoot(metadata.DriveId, OneDriveStorageMessage.DrivePath(objectMessage.Path).Path, credentials).Execute(cancellationToken).ConfigureAwait(false))?.Id
                   ?? metadata.DriveItemId;
        }

        /// <summary>
        /// A null metadata string is passed as the JSON text "null", and a null result throws
        /// FailedToCreateMessagesException.
        /// </summary>
        private static OneDriveObjectStorageMetadata Metadata(ObjectMessage objectMessage) =>
            JsonParser<OneDriveObjectStorageMetadata>.Deserialize(objectMessage.ObjectStorageMetadata ?? "null")
            ?? throw new FailedToCreateMessagesException();

        /// <summary>
        /// Missing OneDrive credentials throw FailedToCreateMessagesException, which Upload, Rename
        /// and Delete rewrap in their own exception types.
        /// </summary>
        private static StorageCredentials Credentials(OneDriveStorageMessage storage, AccountMessage account) =>
            storage.WithAccount(account).OneDriveStorageCredentials?.ToOneDriveCredentials()
            ?? throw new FailedToCreateMessagesException();

        /// <summary>
        /// The item's path below its drive root ("/drive/root:/a/b.txt" gives "a/b.txt").
        /// </summary>
        private static string ItemPath(DriveItem item)
        {
            var parent = item?.ParentReference?.Path;
            // Only the part after the first ':' is kept, with slashes trimmed. A parent path
            // without ':' gives an empty folder, so the result is just the item's name.
            var folder = parent?.Contains(':') == true ? parent[(parent.IndexOf(':') + 1)..].Trim('/') : string.Empty;
            return PathHelper.PrefixPath(folder, item?.Name ?? string.Empty, '/');
        }
    }
}
