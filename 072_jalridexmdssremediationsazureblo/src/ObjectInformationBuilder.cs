/*
 * Builds the object information the operations need from storage and account messages: a download
 * information holding a presigned link to a blob, and the upload information that
 * AzureBlobObjectOperationsService.Upload casts back to. Both resolve the object path into a blob
 * name through the AzureBlobStorageMessage built from the two messages.
 */
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.azureblob.service
{
    internal sealed class ObjectInformationBuilder(IPresignedUrlService presignedUrlService) : IObjectInformationBuilder
    {
        /// <summary>
        /// A read-only SAS link (user delegation) to the blob at this path of the storage's container.
        /// </summary>
        public async Task<DownloadObjectInformation> CreateSdkDownloadObjectInformation(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage,
            CancellationToken cancellationToken = default)
        {
            var storage = AzureBlobStorageMessage.From(storageMessage, accountMessage);
            var uri = await presignedUrlService.GeneratePreSignedUrl(storage.BlobName(objectPath), storage.AzureBlobCredentials, storage.AzureBlobSource.Container,
                cancellationToken).ConfigureAwait(false);
            // The returned information carries only the link, wrapped as REST download
            // information.
            return new RestDownloadObjectInformation(uri);
        }

        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, AccountMessage accountMessage, Stream uploadStream,
            string uploadLocation)
        {
            var storage = AzureBlobStorageMessage.From(destinationStorageMessage, accountMessage);
            // uploadLocation is an object path and is resolved to a blob name here, so Upload
            // receives a name ready to use. The account message travels along with the storage
            // built from it.
            return new AzureBlobObjectUploadInformation(storage, accountMessage, uploadStream, storage.BlobName(uploadLocation));
        }
    }
}
