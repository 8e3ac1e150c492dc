/*
 * Implements the object operations on Alibaba Cloud OSS. Each storage call builds a client from
 * the storage's credentials and maps the object path to a bucket key through Locate. Every failure
 * other than cancellation is wrapped in the operation's own exception type, such as
 * ObjectDownloadException or ObjectDeleteException, which are the types the download and delete
 * handlers retry on. Upload and rename answer with the resulting key, ETag and time, and
 * DeleteEmptyFolders answers the folders whose marker it removed.
 */
using Aliyun.OSS;
using jalridex.mdcs.common;
using jalridex.mdss.alibaba;
using jalridex.mdss.downloader;

namespace jalridex.mdss.remediations.alibabacloud.service
{
    /// <summary>
    /// The storage operations on an Alibaba Cloud OSS bucket; object keys are paths below the storage's folder.
    /// </summary>
    internal sealed class AlibabaCloudObjectOperationsService(
        IAlibabaCloudClientFactory alibabaCloudClientFactory,
        IObjectDownloaderFactory objectDownloaderFactory,
        IStreamHelper streamHelper) : IObjectOperationsService
    {
        public async Task<Stream> GetStream(DownloadObjectInformation downloadObjectInformation, string objectName, string storageId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The downloader is chosen by the factory from the download information, for
                // example the presigned REST form that ObjectInformationBuilder builds.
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
            // The cast sits outside the try, so upload information of another type throws
            // InvalidCastException rather than ObjectUploadException.
            var information = (AlibabaCloudObjectUploadInformation)objectUploadInformation;
            try
            {
                var storage = information.AlibabaCloudStorage.WithAccount(information.Account);
                var client = await alibabaCloudClientFactory.CreateAlibabaCloudClient(storage.AlibabaCloudCredentials).ConfigureAwait(false);
                var result = client.PutObject(storage.AlibabaCloudSource.BucketName, information.ObjectKey, information.UploadStream);
                // The stored metadata keeps the key's folder: the key docs/a.pdf gives docs, and a
                // key without a folder gives an empty string.
                return new UploadObjectResult(result.ETag, information.ObjectKey, DateTime.UtcNow,
                    JsonParser<AlibabaCloudObjectStorageMetadata>.Serialize(new AlibabaCloudObjectStorageMetadata(Path.GetDirectoryName(information.ObjectKey) ?? string.Empty)));
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectUploadException($"Failed to upload object {information.ObjectKey}", e);
            }
        }

        /// <summary>
        /// OSS has no rename: the object is copied under the new name, then the old key is removed.
        /// </summary>
        public async Task<RenameObjectResult> Rename(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, string newObjectName,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var (client, bucket, key) = await Locate(storage, accountMessage, objectMessage).ConfigureAwait(false);
                // The new key stays in the old key's folder, and any backslashes that
                // Path.GetDirectoryName returns on Windows are turned back into OSS slashes.
                var newKey = PathHelper.PrefixPath(Path.GetDirectoryName(key)?.Replace('\\', '/') ?? string.Empty, newObjectName, '/');
                // The old object's content streams straight into the new put, and the old key is
                // deleted only after the put returns, so a failed copy leaves the old object in
                // place.
                using var content = client.GetObject(bucket, key).Content;
                var result = client.PutObject(bucket, newKey, content);
                client.DeleteObject(bucket, key);
                return new RenameObjectResult(result.ETag, newKey, DateTime.UtcNow);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectRenameException($"Failed to rename object {objectMessage.Name} to {newObjectName}", e);
            }
        }

        /// <summary>
        /// OSS answers a delete of a missing key with success, so the key is looked up first.
        /// </summary>
        public async Task Delete(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, CancellationToken cancellationToken = default)
        {
            try
            {
                var (client, bucket, key) = await Locate(storage, accountMessage, objectMessage).ConfigureAwait(false);
                // Fetching first makes a missing key throw, which is then wrapped as
                // ObjectDeleteException; the fetched object is disposed at once and its content is
                // not used.
                client.GetObject(bucket, key).Dispose();
                client.DeleteObject(bucket, key);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectDeleteException($"Failed to delete object {objectMessage.Name}", e);
            }
        }

        /// <summary>
        /// A folder is a key prefix (from the bucket root, as discovery lists it): one that holds nothing but its marker ("folder/")
        /// loses the marker; the deleted ones are answered.
        /// </summary>
        public async Task<IEnumerable<string>> DeleteEmptyFolders(FolderDeleteInformation folderDeleteInformation, CancellationToken cancellationToken = default)
        {
            var storage = AlibabaCloudStorageMessage.From(folderDeleteInformation.Storage, folderDeleteInformation.Account);
            var client = await alibabaCloudClientFactory.CreateAlibabaCloudClient(storage.AlibabaCloudCredentials).ConfigureAwait(false);
            var deleted = new List<string>();
            foreach (var folder in folderDeleteInformation.FolderPaths)
            {
                // Normalises the folder to one trailing slash, so a/b and a/b// both become a/b/.
                var prefix = folder.TrimEnd('/') + "/";
                // Two keys are enough: a folder counts as empty only when the listing holds
                // exactly its marker, and a missing marker or any second key skips it.
                var listing = client.ListObjects(new ListObjectsRequest(storage.AlibabaCloudSource.BucketName) { Prefix = prefix, MaxKeys = 2 });
                if (!listing.ObjectSummaries.Select(o => o.Key).SequenceEqual([prefix])) continue;
                client.DeleteObject(storage.AlibabaCloudSource.BucketName, prefix);
                deleted.Add(folder);
            }
            return deleted;
        }

        /// <summary>
        /// A new client is built on every call, and the key comes from the storage's ObjectKey for
        /// the object's path.
        /// </summary>
        private async Task<(OssClient Client, string Bucket, string Key)> Locate(StorageMessage storageMessage, AccountMessage accountMessage, ObjectMessage objectMessage)
        {
            var storage = AlibabaCloudStorageMessage.From(storageMessage, accountMessage);
            var client = await alibabaCloudClientFactory.CreateAlibabaCloudClient(storage.AlibabaCloudCredentials).ConfigureAwait(false);
            return (client, storage.AlibabaCloudSource.BucketName, storage.ObjectKey(objectMessage.Path));
        }
    }
}
