/*
 * Carries out blob-level changes on an Azure Blob container for the remediation actions: fetching
 * an object's content as a stream, uploading a block blob, renaming, deleting, and removing
 * folders that hold nothing but their marker blob. Upload, rename and delete each go through a
 * freshly created blob request from the requests factory. Every failure other than cancellation is
 * wrapped in an operation-specific exception, which the delete and download command handlers'
 * retry policies key on. Each call builds its own AzureBlobStorageMessage from the storage and
 * account messages, so no state is kept between calls.
 */
using Azure.Storage.Blobs;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdss.downloader;
using BlobType = jalridex.mdcs.models.BlobType;

namespace jalridex.mdss.remediations.azureblob.service
{
    /// <summary>
    /// The storage operations on an Azure Blob container, through 003's blob requests; blob names are object paths without
    /// the container. Downloads go through the shared downloaders, so the source of a move may be any protocol.
    /// </summary>
    internal sealed class AzureBlobObjectOperationsService(
        IAzureBlobRequestsFactory azureBlobRequestsFactory,
        IAzureBlobClientFactory azureBlobClientFactory,
        IObjectDownloaderFactory objectDownloaderFactory,
        IStreamHelper streamHelper) : IObjectOperationsService
    {
        /// <summary>
        /// The downloader is chosen from the download information alone; objectName and storageId
        /// only feed the error message. A status other than Success becomes an
        /// ObjectDownloadException, the exception the download command retries on.
        /// </summary>
        public async Task<Stream> GetStream(DownloadObjectInformation downloadObjectInformation, string objectName, string storageId,
            CancellationToken cancellationToken = default)
        {
            var contentData = await objectDownloaderFactory.CreateObjectDownloader(downloadObjectInformation)
                .DownloadObject(downloadObjectInformation, cancellationToken).ConfigureAwait(false);
            // contentData is disposed on every way out of this block, including the throw below,
            // so the returned stream is built from it before the block ends.
            await using (contentData.ConfigureAwait(false))
            {
                if (contentData.ObjectContentDataStatus != ObjectContentDataStatus.Success)
                {
                    throw new ObjectDownloadException($"Failed to download object {objectName} for storage {storageId}: {contentData.ObjectContentDataStatus}");
                }
                return await streamHelper.CreateFromContentData(contentData, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<UploadObjectResult> Upload(ObjectUploadInformation objectUploadInformation, CancellationToken cancellationToken = default)
        {
            // The cast throws InvalidCastException for any other upload information type. It sits
            // outside the try, so that failure is not turned into an ObjectUploadException;
            // ObjectInformationBuilder.CreateUploadObjectInformation is what produces this type.
            var information = (AzureBlobObjectUploadInformation)objectUploadInformation;
            var storage = information.AzureBlobStorage;
            try
            {
                // Uploads are always written as block blobs, under the blob name the builder
                // already resolved from the object path.
                var properties = await azureBlobRequestsFactory.CreateBlobRequest().UploadBlob(new BlobUploadParameters
                {
                    AzureBlobCredentials = storage.AzureBlobCredentials.ToAzureBlobCredentials(),
                    ContainerName = storage.AzureBlobSource.Container,
                    BlobName = information.BlobName,
                    Stream = information.UploadStream,
                    BlobType = BlobType.Block
                }, cancellationToken).ConfigureAwait(false);
                // Trim('"') strips the surrounding double quotes from the ETag text, so an ETag
                // shown as "0x1" with its quotes becomes the bare hash 0x1. The object path is
                // rebuilt from the blob name, and the metadata records the blob type the service
                // reported.
                return new UploadObjectResult(properties.ETag.ToString().Trim('"'), storage.ObjectPath(information.BlobName), properties.LastModified.UtcDateTime,
                    JsonParser<AzureBlobObjectStorageMetadata>.Serialize(new AzureBlobObjectStorageMetadata(properties.BlobType)));
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // The original failure is kept as the inner exception. Cancellation passes through
                // unwrapped, so callers can tell it apart from a failed upload.
                throw new ObjectUploadException($"Failed to upload object {information.BlobName} to container {storage.AzureBlobSource.Container}", e);
            }
        }

        /// <summary>
        /// 003 renames by a server-side copy to the new name in the same folder, then deletes the old blob.
        /// </summary>
        public async Task<RenameObjectResult> Rename(StorageMessage storageMessage, AccountMessage accountMessage, ObjectMessage objectMessage, string newObjectName,
            CancellationToken cancellationToken = default)
        {
            // Both blob names are worked out before the try, so a failure here reaches the caller
            // unwrapped rather than as ObjectRenameException. The new name comes from the object's
            // path with only its name replaced.
            var storage = AzureBlobStorageMessage.From(storageMessage, accountMessage);
            var blobName = storage.BlobName(objectMessage.Path);
            var newBlobName = storage.BlobName(objectMessage.WithName(newObjectName).Path);
            try
            {
                var properties = await azureBlobRequestsFactory.CreateBlobRequest().RenameBlob(new BlobRenameParameters
                {
                    AzureBlobCredentials = storage.AzureBlobCredentials.ToAzureBlobCredentials(),
                    ContainerName = storage.AzureBlobSource.Container,
                    OldFileName = blobName,
                    NewFileName = newBlobName
                }, cancellationToken).ConfigureAwait(false);
                // The result describes the blob under its new name: its bare ETag, its object path
                // and its last-modified time, all taken from the properties the rename returned.
                return new RenameObjectResult(properties.ETag.ToString().Trim('"'), storage.ObjectPath(newBlobName), properties.LastModified.UtcDateTime);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new ObjectRenameException($"Failed to rename object {objectMessage.Name} to {newObjectName}", e);
            }
        }

        /// <summary>
        /// 003 refuses a missing or leased blob.
        /// </summary>
        public async Task Delete(StorageMessage storageMessage, AccountMessage accountMessage, ObjectMessage objectMessage, CancellationToken cancellationToken = default)
        {
            var storage = AzureBlobStorageMessage.From(storageMessage, accountMessage);
            try
            {
                await azureBlobRequestsFactory.CreateBlobRequest().DeleteBlob(new BlobOperationsParameters
                {
                    AzureBlobCredentials = storage.AzureBlobCredentials.ToAzureBlobCredentials(),
                    ContainerName = storage.AzureBlobSource.Container,
                    BlobName = storage.BlobName(objectMessage.Path)
                }, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Everything but cancellation is rethrown as ObjectDeleteException, the one
                // exception DeleteObjectCommandHandler retries and turns into a Failed result.
                throw new ObjectDeleteException($"Failed to delete object {objectMessage.Name}", e);
            }
        }

        /// <summary>
        /// A folder of a container is a name prefix: one with no blob under it but its marker ("folder/") is deleted with
        /// its marker, named as listed (the client keeps its trailing slash); the ones whose marker was deleted are answered.
        /// </summary>
        public async Task<IEnumerable<string>> DeleteEmptyFolders(FolderDeleteInformation folderDeleteInformation, CancellationToken cancellationToken = default)
        {
            var storage = AzureBlobStorageMessage.From(folderDeleteInformation.Storage, folderDeleteInformation.Account);
            // One container client, built once, serves every folder in the request.
            var container = azureBlobClientFactory.GetBlobServiceClient(storage.AzureBlobCredentials.ToAzureBlobCredentials(), new BlobClientOptions { TrimBlobNameSlashes = false })
                .GetBlobContainerClient(storage.AzureBlobSource.Container);
            var deleted = new List<string>();
            foreach (var folder in folderDeleteInformation.FolderPaths)
            {
                // Normalises the folder to exactly one trailing slash: a blob name of a/b and one
                // of a/b/ both give the prefix a/b/, so the marker and the children are matched
                // the same way.
                var prefix = storage.BlobName(folder).TrimEnd('/') + "/";
                var empty = true;
                // The listing is flat, so blobs at any depth count. A folder a/b/ holding only
                // a/b/c/ is not empty, because a/b/c/ differs from the prefix. The loop stops at
                // the first such blob, so at most one non-marker entry is read per folder.
                await foreach (var blob in container.GetBlobsAsync(prefix: prefix, cancellationToken: cancellationToken).ConfigureAwait(false))
                {
                    if (blob.Name == prefix) continue;
                    empty = false;
                    break;
                }
                // A folder with any other blob under it is skipped and left out of the answer.
                if (!empty) continue;
                // DeleteIfExistsAsync answers false when no marker exists, so a prefix with no
                // blobs at all is never reported as deleted.
                if ((await container.GetBlobClient(prefix).DeleteIfExistsAsync(cancellationToken: cancellationToken).ConfigureAwait(false)).Value)
                    deleted.Add(folder);
            }
            // Folders come back in request order; an empty FolderPaths gives an empty list.
            return deleted;
        }
    }
}
