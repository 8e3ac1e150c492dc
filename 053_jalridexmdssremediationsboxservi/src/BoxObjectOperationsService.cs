/*
 * Runs object operations against Box, each through a client acting as a specific Box user: the
 * upload's owner, the user in the rename or delete information, or the user recorded for each side
 * of a metadata copy. Reading content goes through the shared downloaders instead. Uploads create
 * the folder path as needed and turn a name clash into a new version of the existing file. Rename
 * and delete first look the file up by name in the folder recorded in the object's metadata,
 * falling back to the stored id. Failures other than cancellation are rethrown as the operation's
 * object exception, except in empty-folder deletion.
 */
using Box.V2.Exceptions;
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdss.downloader;

namespace jalridex.mdss.remediations.box.service
{
    /// <summary>
    /// For Box, metadata copying between two objects is added to the common operations.
    /// </summary>
    internal interface IBoxObjectOperationsService : IObjectOperationsService
    {
        Task CopyMetadata(StorageMessage sourceStorage, StorageMessage destinationStorage, ObjectMessage sourceObject,
            ObjectMessage destinationObject, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// The storage operations on Box, each run as the Box user that owns the object (or the upload's owner).
    /// </summary>
    internal sealed class BoxObjectOperationsService(
        IBoxClientFactory boxClientFactory,
        IBoxObjectOperationsRequestsFactory requestsFactory,
        IBoxRequestsFactory boxRequestsFactory,
        IBoxMetadataService boxMetadataService,
        IObjectDownloaderFactory objectDownloaderFactory,
        IStreamHelper streamHelper,
        ObjectInformationBuilder objectInformationBuilder) : IBoxObjectOperationsService
    {
        public async Task<Stream> GetStream(DownloadObjectInformation downloadObjectInformation, string objectName, string storageId,
            CancellationToken cancellationToken = default)
        {
            // Any failure other than cancellation, whether from choosing the downloader,
            // downloading or building the stream, becomes ObjectDownloadException.
            try
            {
                var contentData = await objectDownloaderFactory.CreateObjectDownloader(downloadObjectInformation)
                    .DownloadObject(downloadObjectInformation, cancellationToken).ConfigureAwait(false);
                return await streamHelper.CreateFromContentData(contentData, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectDownloadException($"Failed to download object {objectName} for storage {storageId}", e);
            }
        }

        public async Task<UploadObjectResult> Upload(ObjectUploadInformation objectUploadInformation, CancellationToken cancellationToken = default)
        {
            // This needs the Box subtype. Any other type fails with InvalidCastException, which is
            // thrown unwrapped because the cast comes before the try.
            var information = (BoxObjectUploadInformation)objectUploadInformation;
            try
            {
                // Missing credentials throw ObjectUploadException, which the catch filter below
                // lets through without wrapping it again.
                var credentials = Credentials(information.BoxStorage, information.Account);
                var userClient = await boxClientFactory.CreateUserClient(credentials, information.OwnerId, cancellationToken).ConfigureAwait(false);
                // Example: UploadLocation "a/b/c.txt" gives folder "a/b", while a bare name gives
                // "" and the file lands in the owner's root. Backslashes from the directory name
                // are turned into slashes for EnsureFolder.
                var folder = Path.GetDirectoryName(information.UploadLocation)?.Replace('\\', '/') ?? string.Empty;
                var folderId = await EnsureFolder(userClient, folder).ConfigureAwait(false);
                BoxFile file;
                try
                {
                    // A conflict whose inner BoxConflictException names a conflicting file is
                    // handled just below. A conflict without one falls to the outer catch and
                    // becomes ObjectUploadException.
                    file = await requestsFactory.Upload(userClient,
                            new BoxFileRequest { Name = information.ObjectName, Parent = new BoxRequestEntity { Id = folderId, Type = BoxType.folder } },
                            information.UploadStream)
                        .Execute(cancellationToken).ConfigureAwait(false);
                }
                catch (BoxFileAlreadyExistsException e) when ((e.InnerException as BoxConflictException<BoxFile>)?.ConflictingItems?.FirstOrDefault() is { } existing)
                {
                    // The name is taken: the upload replaces that file as its new version.
                    file = await userClient.FilesManager.UploadNewVersionAsync(information.ObjectName, existing.Id, information.UploadStream)
                        .ConfigureAwait(false);
                }

                // This is serialized into the result as the object's storage metadata. Among its
                // values it records the owner id, the folder id and the new file's id.
                var metadata = new BoxObjectStorageMetadata(information.OwnerId, file.OwnedBy?.Login, file.OwnedBy?.Name,
                    file.OwnedBy?.Name, folderId, file.Id);
                // The path is rebuilt from the folder and the name Box returned. A missing
                // modification time falls back to this host's UTC clock.
                return new UploadObjectResult(file.Sha1, PathHelper.PrefixPath(folder, file.Name, '/'),
                    file.ModifiedAt ?? DateTime.UtcNow, JsonParser<BoxObjectStorageMetadata>.Serialize(metadata));
            }
            catch (Exception e) when (e is not OperationCanceledException and not ObjectUploadException)
            {
                throw new ObjectUploadException($"Failed to upload object {information.ObjectName}", e);
            }
        }

        public async Task<RenameObjectResult> Rename(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage,
            string newObjectName, CancellationToken cancellationToken = default)
        {
            var information = objectInformationBuilder.CreateRenameObjectInformation(WithAccount(storage, accountMessage), objectMessage, newObjectName);
            try
            {
                var userClient = await boxClientFactory.CreateUserClient(information.Credentials, information.UserId, cancellationToken).ConfigureAwait(false);
                // ItemId picks the file that is actually at the object's path, so Update renames
                // that file rather than always the id held in the information.
                var file = await requestsFactory.Update(userClient, new BoxFileRequest { Id = await ItemId(userClient, objectMessage, information.ObjectId, cancellationToken).ConfigureAwait(false), Name = newObjectName })
                    .Execute(cancellationToken).ConfigureAwait(false);
                // The returned path keeps the folder of the object's original path and pairs it
                // with the name Box returned.
                var folder = Path.GetDirectoryName(objectMessage.Path)?.Replace('\\', '/') ?? string.Empty;
                return new RenameObjectResult(file.Sha1, PathHelper.PrefixPath(folder, file.Name, '/'), file.ModifiedAt ?? DateTime.UtcNow);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectRenameException($"Failed to rename object {objectMessage.Name} to {newObjectName}", e);
            }
        }

        public async Task Delete(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage,
            CancellationToken cancellationToken = default)
        {
            var information = objectInformationBuilder.CreateDeleteObjectInformation(WithAccount(storage, accountMessage), objectMessage);
            try
            {
                var userClient = await boxClientFactory.CreateUserClient(information.Credentials, information.UserId, cancellationToken).ConfigureAwait(false);
                // The delete uses the same id resolution as rename, so a file replaced under the
                // same name is the one removed.
                await requestsFactory.Delete(userClient, await ItemId(userClient, objectMessage, information.ObjectId, cancellationToken).ConfigureAwait(false))
                    .Execute(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectDeleteException($"Failed to delete object {objectMessage.Name}", e);
            }
        }

        /// <summary>
        /// Each listed folder is as discovery gives it, {"UserId","FolderId"}: one that holds no item is deleted as that user;
        /// the deleted ones are answered.
        /// </summary>
        public async Task<IEnumerable<string>> DeleteEmptyFolders(FolderDeleteInformation folderDeleteInformation, CancellationToken cancellationToken = default)
        {
            // One set of credentials serves every folder; only the acting user changes from entry
            // to entry.
            var credentials = WithAccount(folderDeleteInformation.Storage, folderDeleteInformation.Account).BoxStorageCredentials;
            var deleted = new List<string>();
            foreach (var folder in folderDeleteInformation.FolderPaths)
            {
                // Each entry is a JSON string, not a path; it is parsed to get the acting user and
                // the folder id.
                var details = JsonParser<BoxFolderDetails>.Deserialize(folder);
                var userClient = await boxClientFactory.CreateUserClient(credentials, details.UserId, cancellationToken).ConfigureAwait(false);
                // A page of one item is enough, because TotalCount counts all items in the folder;
                // any count above zero skips the folder.
                if ((await userClient.FoldersManager.GetFolderItemsAsync(details.FolderId, 1).ConfigureAwait(false)).TotalCount > 0) continue;
                // Errors here are neither caught nor wrapped, so one failing folder ends the loop
                // and the folders already deleted are not returned.
                await userClient.FoldersManager.DeleteAsync(details.FolderId).ConfigureAwait(false);
                // The original JSON string is reported, so callers can match it to the entry they
                // sent.
                deleted.Add(folder);
            }
            return deleted;
        }

        private sealed record BoxFolderDetails(string UserId, string FolderId);

        public async Task CopyMetadata(StorageMessage sourceStorage, StorageMessage destinationStorage, ObjectMessage sourceObject,
            ObjectMessage destinationObject, CancellationToken cancellationToken = default)
        {
            var information = objectInformationBuilder.CreateCopyMetadataObjectInformation(sourceStorage, destinationStorage, sourceObject, destinationObject);
            try
            {
                // Two clients are built because the source and destination may belong to different
                // users or storages.
                var sourceClient = await boxClientFactory.CreateUserClient(information.SourceStorage.BoxStorageCredentials, information.SourceUserId, cancellationToken)
                    .ConfigureAwait(false);
                var destinationClient = await boxClientFactory.CreateUserClient(information.DestinationStorage.BoxStorageCredentials,
                    information.DestinationUserId, cancellationToken).ConfigureAwait(false);
                await boxMetadataService.CopyMetadata(sourceClient, destinationClient, information.SourceObjectId,
                    information.DestinationObjectId, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectCopyMetadataException($"Failed to copy metadata of object {sourceObject.Name}", e);
            }
        }

        /// <summary>
        /// Rollback and revert name an object by its path while its metadata keeps the original's ids: the file of that name
        /// in the object's folder is meant, else the metadata's file.
        /// </summary>
        private async Task<string> ItemId(IBoxClient userClient, ObjectMessage objectMessage, string objectId, CancellationToken cancellationToken)
        {
            // Objects with no metadata, or with metadata that has no ParentId, fall straight back
            // to the stored id.
            var parentId = JsonParser<BoxObjectStorageMetadata>.Deserialize(objectMessage.ObjectStorageMetadata)?.ParentId;
            if (string.IsNullOrEmpty(parentId)) return objectId;
            // Folder items are read page by page. The first file with exactly the object's name
            // ends the search, and later pages are not fetched.
            await foreach (var page in boxRequestsFactory.CreateBoxItemsRequests().GetFolderItems(userClient, parentId, cancellation: cancellationToken).ConfigureAwait(false))
            {
                // Names are compared case-sensitively, and a folder with that name is ignored.
                if (page.FirstOrDefault(i => i.Type == "file" && i.Name == objectMessage.Name) is { } item) return item.Id;
            }
            // If no file of that name is in the folder, the stored id is kept.
            return objectId;
        }

        private static BoxStorageMessage WithAccount(StorageMessage storage, AccountMessage account) =>
            BoxStorageMessage.From(storage, account);

        /// <summary>
        /// Missing credentials are raised as ObjectUploadException, since Upload is this method's
        /// only caller.
        /// </summary>
        private static BoxCredentialsMessage Credentials(BoxStorageMessage storage, AccountMessage account) =>
            storage.WithAccount(account).BoxStorageCredentials ?? throw new ObjectUploadException("Box credentials are missing");

        /// <summary>
        /// Walks the folder path from the user's root, creating each folder that is not there yet.
        /// </summary>
        private static async Task<string> EnsureFolder(IBoxClient userClient, string folderPath)
        {
            // Example: "a/b" creates "a" under the root and then "b" inside it. Empty segments are
            // dropped, so "/a//b/" walks the same two names and "" returns the root id.
            var folderId = BoxConstants.RootFolderId;
            foreach (var name in (folderPath ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    // Creation is tried first, and the id of each new or existing folder becomes
                    // the parent for the next name.
                    folderId = (await userClient.FoldersManager.CreateAsync(new BoxFolderRequest
                    {
                        Name = name,
                        Parent = new BoxRequestEntity { Id = folderId, Type = BoxType.folder }
                    }).ConfigureAwait(false)).Id;
                }
                catch (BoxConflictException<BoxFolder> e) when (e.ConflictingItems?.FirstOrDefault() is { } existing)
                {
                    // A conflict that names an existing folder reuses that folder; a conflict
                    // without conflicting items is rethrown.
                    folderId = existing.Id;
                }
            }

            return folderId;
        }
    }
}
