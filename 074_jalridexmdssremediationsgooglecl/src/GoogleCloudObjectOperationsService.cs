/*
 * Implements download, upload, rename, delete and empty-folder cleanup against Cloud Storage for
 * the remediation handlers. Every method except GetStream creates a storage client from the
 * storage's credentials and disposes it afterwards. Except in DeleteEmptyFolders, failures are
 * wrapped in a specific exception type that the retry policies catch, while
 * OperationCanceledException always passes through unwrapped.
 */
using Google.Cloud.Storage.V1;
using jalridex.mdcs.common;
using jalridex.mdss.downloader;
using jalridex.mdss.googlecloud;

namespace jalridex.mdss.remediations.googlecloud.service
{
    /// <summary>
    /// The storage operations on a Google Cloud Storage bucket; object names are paths below the storage's folder.
    /// </summary>
    internal sealed class GoogleCloudObjectOperationsService(
        IGoogleCloudClientFactory googleCloudClientFactory,
        IObjectDownloaderFactory objectDownloaderFactory,
        IStreamHelper streamHelper) : IObjectOperationsService
    {
        /// <summary>
        /// The download goes through the generic downloader and not through the storage client, and
        /// objectName and storageId appear only in the error message.
        /// </summary>
        public async Task<Stream> GetStream(DownloadObjectInformation downloadObjectInformation, string objectName, string storageId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var contentData = await objectDownloaderFactory.CreateObjectDownloader(downloadObjectInformation)
                    .DownloadObject(downloadObjectInformation, cancellationToken).ConfigureAwait(false);
                // The downloaded content data is turned into a stream by the stream helper before
                // it is returned.
                return await streamHelper.CreateFromContentData(contentData, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectDownloadException($"Failed to download object {objectName} for storage {storageId}", e);
            }
        }

        public async Task<UploadObjectResult> Upload(ObjectUploadInformation objectUploadInformation, CancellationToken cancellationToken = default)
        {
            // The cast is outside the try block, so upload information of another type throws
            // InvalidCastException, not ObjectUploadException.
            var information = (GoogleCloudObjectUploadInformation)objectUploadInformation;
            try
            {
                var storage = information.GoogleCloudStorage.WithAccount(information.Account);
                using var client = await googleCloudClientFactory.CreateGoogleCloudClient(storage.GoogleCloudCredentials, cancellationToken).ConfigureAwait(false);
                var result = await client.UploadObjectAsync(storage.GoogleCloudSource.BucketName, information.ObjectName, null, information.UploadStream,
                    cancellationToken: cancellationToken).ConfigureAwait(false);
                // The metadata keeps the directory part of the object name; for example "in/a.txt"
                // gives "in", and a bare name gives an empty string.
                return new UploadObjectResult(result.ETag, information.ObjectName, result.GetLastModifiedTime(),
                    JsonParser<GoogleCloudObjectStorageMetadata>.Serialize(new GoogleCloudObjectStorageMetadata(Path.GetDirectoryName(information.ObjectName) ?? string.Empty)));
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectUploadException($"Failed to upload object {information.ObjectName}", e);
            }
        }

        /// <summary>
        /// Cloud Storage has no rename: the object is copied under the new name, then the old name is removed.
        /// </summary>
        public async Task<RenameObjectResult> Rename(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, string newObjectName,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var (client, bucket, name) = await Locate(storage, accountMessage, objectMessage, cancellationToken).ConfigureAwait(false);
                using (client)
                {
                    // The new name stays in the old object's directory, with backslashes turned
                    // into '/'; for example "in/a.txt" renamed to "b.txt" becomes "in/b.txt".
                    var newName = PathHelper.PrefixPath(Path.GetDirectoryName(name)?.Replace('\\', '/') ?? string.Empty, newObjectName, '/');
                    var result = await client.CopyObjectAsync(bucket, name, bucket, newName, cancellationToken: cancellationToken).ConfigureAwait(false);
                    // The copy happens before the delete, so if the delete fails both names exist
                    // and ObjectRenameException is thrown.
                    await client.DeleteObjectAsync(bucket, name, cancellationToken: cancellationToken).ConfigureAwait(false);
                    return new RenameObjectResult(result.ETag, newName, result.GetLastModifiedTime());
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectRenameException($"Failed to rename object {objectMessage.Name} to {newObjectName}", e);
            }
        }

        /// <summary>
        /// Cloud Storage answers a delete of a missing object with "not found", which fails the delete.
        /// </summary>
        public async Task Delete(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, CancellationToken cancellationToken = default)
        {
            try
            {
                var (client, bucket, name) = await Locate(storage, accountMessage, objectMessage, cancellationToken).ConfigureAwait(false);
                using (client)
                {
                    await client.DeleteObjectAsync(bucket, name, cancellationToken: cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectDeleteException($"Failed to delete object {objectMessage.Name}", e);
            }
        }

        /// <summary>
        /// A folder is a name prefix: a folder that still holds objects (other than its own placeholder "folder/") is kept;
        /// an empty one loses its placeholder, if it has one.
        /// </summary>
        public async Task<IEnumerable<string>> DeleteEmptyFolders(FolderDeleteInformation folderDeleteInformation, CancellationToken cancellationToken = default)
        {
            // This method has no try block, so client and listing failures propagate unwrapped.
            var storage = GoogleCloudStorageMessage.From(folderDeleteInformation.Storage, folderDeleteInformation.Account);
            using var client = await googleCloudClientFactory.CreateGoogleCloudClient(storage.GoogleCloudCredentials, cancellationToken).ConfigureAwait(false);
            var deleted = new List<string>();
            foreach (var folder in folderDeleteInformation.FolderPaths)
            {
                // One trailing slash is ensured; for example "a/b" and "a/b//" both give the
                // prefix "a/b/".
                var prefix = folder.TrimEnd('/') + "/";
                // Two results are enough: object names are unique, so a second entry must be a
                // name other than the placeholder.
                var listing = await client.ListObjectsAsync(storage.GoogleCloudSource.BucketName, prefix).ReadPageAsync(2, cancellationToken).ConfigureAwait(false);
                if (listing.Any(o => o.Name != prefix)) continue;
                if (listing.Any())
                    await client.DeleteObjectAsync(storage.GoogleCloudSource.BucketName, prefix, cancellationToken: cancellationToken).ConfigureAwait(false);
                // A folder with no objects at all is still reported as deleted, even though
                // nothing was removed.
                deleted.Add(folder);
            }
            return deleted;
        }

        /// <summary>
        /// The caller owns the returned client and must dispose it, as Rename and Delete do with
        /// using.
        /// </summary>
        private async Task<(StorageClient Client, string Bucket, string Name)> Locate(StorageMessage storageMessage, AccountMessage accountMessage, ObjectMessage objectMessage,
            CancellationToken cancellationToken)
        {
            var storage = GoogleCloudStorageMessage.From(storageMessage, accountMessage);
            var client = await googleCloudClientFactory.CreateGoogleCloudClient(storage.GoogleCloudCredentials, cancellationToken).ConfigureAwait(false);
            // The object name is derived from the object's Path through the storage message, not
            // from its Name.
            return (client, storage.GoogleCloudSource.BucketName, storage.ObjectName(objectMessage.Path));
        }
    }
}
