/*
 * Implements the object operations for Azure Files. Each call builds a new ShareClient from the
 * storage's credentials through the client factory and addresses objects by paths relative to the
 * share root. Downloads go through a downloader chosen by the factory and are turned into a stream
 * by the stream helper; uploads, renames and deletes use the share's directory and file clients.
 * Every operation except DeleteEmptyFolders wraps non-cancellation failures in its own exception
 * type, which is what the upload handler's retry policy catches.
 */
using Azure.Storage.Files.Shares;
using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;
using jalridex.mdss.downloader;

namespace jalridex.mdss.remediations.azurefiles.service
{
    /// <summary>
    /// The storage operations on an Azure Files share; object paths run from the share root.
    /// </summary>
    internal sealed class AzureFilesObjectOperationsService(
        IAzureFilesClientFactory azureFilesClientFactory,
        IObjectDownloaderFactory objectDownloaderFactory,
        IStreamHelper streamHelper) : IObjectOperationsService
    {
        public async Task<Stream> GetStream(DownloadObjectInformation downloadObjectInformation, string objectName, string storageId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The downloader is chosen from the download information itself, and its content
                // data is then turned into a stream.
                var contentData = await objectDownloaderFactory.CreateObjectDownloader(downloadObjectInformation)
                    .DownloadObject(downloadObjectInformation, cancellationToken).ConfigureAwait(false);
                return await streamHelper.CreateFromContentData(contentData, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectDownloadException($"Failed to download object {objectName} for storage {storageId}", e);
            }
        }

        /// <summary>
        /// The file's folders are created where missing, then the file at its length, then its content range by range.
        /// </summary>
        public async Task<UploadObjectResult> Upload(ObjectUploadInformation objectUploadInformation, CancellationToken cancellationToken = default)
        {
            // The cast runs before the try, so information of another type throws
            // InvalidCastException instead of ObjectUploadException.
            var information = (AzureFilesObjectUploadInformation)objectUploadInformation;
            try
            {
                var directory = Share(information.AzureFilesStorage).GetRootDirectoryClient();
                // Empty entries are dropped, so leading, trailing or doubled slashes are ignored.
                // For example, "/a//b/c.txt" gives [a, b, c.txt]: folders a and a/b are created
                // where missing, and the file is c.txt. An empty path gives no segments, and the
                // range throws, which is reported as ObjectUploadException.
                var segments = information.FilePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
                foreach (var folder in segments[..^1])
                {
                    directory = directory.GetSubdirectoryClient(folder);
                    await directory.CreateIfNotExistsAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                }

                var content = information.UploadStream;
                // The file must be created with its final size, which a non-seekable stream cannot
                // give, so such content is first copied whole into memory and rewound.
                if (!content.CanSeek)
                {
                    content = new MemoryStream();
                    await information.UploadStream.CopyToAsync(content, cancellationToken).ConfigureAwait(false);
                    content.Position = 0;
                }

                var file = directory.GetFileClient(segments[^1]);
                // The size is the bytes left after the current position. For example, a 100-byte
                // stream at position 40 creates a 60-byte file.
                await file.CreateAsync(content.Length - content.Position, cancellationToken: cancellationToken).ConfigureAwait(false);
                // With no bytes left, the file is created empty and no upload call is made.
                if (content.Length > content.Position)
                {
                    await file.UploadAsync(content, cancellationToken: cancellationToken).ConfigureAwait(false);
                }

                // The etag and last-modified time are read back after the content is written, so
                // the result describes the finished file. The storage metadata is always an empty
                // AzureFilesObjectStorageMetadata.
                var properties = (await file.GetPropertiesAsync(cancellationToken: cancellationToken).ConfigureAwait(false)).Value;
                return new UploadObjectResult(properties.ETag.ToString(), file.Path, properties.LastModified.UtcDateTime,
                    JsonParser<AzureFilesObjectStorageMetadata>.Serialize(new AzureFilesObjectStorageMetadata()));
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectUploadException($"Failed to upload object {information.FilePath}", e);
            }
        }

        public async Task<RenameObjectResult> Rename(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, string newObjectName,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var file = File(storage, accountMessage, objectMessage);
                // The renamed file stays in its folder. GetDirectoryName may return backslashes,
                // so they are turned into '/' before PrefixPath joins the folder and the new name;
                // a file at the root gives an empty folder.
                var newPath = PathHelper.PrefixPath(Path.GetDirectoryName(file.Path)?.Replace('\\', '/') ?? string.Empty, newObjectName, '/');
                // RenameAsync returns a client for the new path, so the properties and path come
                // from the renamed file.
                var renamed = (await file.RenameAsync(newPath, cancellationToken: cancellationToken).ConfigureAwait(false)).Value;
                var properties = (await renamed.GetPropertiesAsync(cancellationToken: cancellationToken).ConfigureAwait(false)).Value;
                return new RenameObjectResult(properties.ETag.ToString(), renamed.Path, properties.LastModified.UtcDateTime);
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
                await File(storage, accountMessage, objectMessage).DeleteAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectDeleteException($"Failed to delete object {objectMessage.Name}", e);
            }
        }

        /// <summary>
        /// Deletes the listed folders (paths from the share root) that exist and are empty, and answers with those.
        /// </summary>
        public async Task<IEnumerable<string>> DeleteEmptyFolders(FolderDeleteInformation folderDeleteInformation, CancellationToken cancellationToken = default)
        {
            // Unlike the other operations, this method has no try, so errors from the share
            // propagate unwrapped and folders deleted before the failure are not reported.
            var share = Share(AzureFilesStorageMessage.From(folderDeleteInformation.Storage, folderDeleteInformation.Account));
            var deleted = new List<string>();
            foreach (var folder in folderDeleteInformation.FolderPaths)
            {
                // The slashes are trimmed because directory paths are taken relative to the share
                // root.
                var directory = share.GetDirectoryClient(folder.Trim('/'));
                if (!await directory.ExistsAsync(cancellationToken).ConfigureAwait(false)) continue;
                // Only the first entry is requested. If there is one, the folder is not empty and
                // is skipped, and the enumerator is disposed before the next folder.
                var entries = directory.GetFilesAndDirectoriesAsync(cancellationToken: cancellationToken).GetAsyncEnumerator(cancellationToken);
                await using (entries.ConfigureAwait(false))
                {
                    if (await entries.MoveNextAsync().ConfigureAwait(false)) continue;
                }

                await directory.DeleteAsync(cancellationToken).ConfigureAwait(false);
                // The folder is reported as given in the input, before its slashes were trimmed.
                deleted.Add(folder);
            }

            return deleted;
        }

        private ShareClient Share(AzureFilesStorageMessage storage) => azureFilesClientFactory.CreateShareClient(storage.AzureFilesCredentials);

        /// <summary>
        /// The object's leading slash is removed so its path resolves from the share's root
        /// directory.
        /// </summary>
        private ShareFileClient File(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage) =>
            Share(AzureFilesStorageMessage.From(storage, accountMessage)).GetRootDirectoryClient().GetFileClient(objectMessage.Path.TrimStart('/'));
    }
}
