/*
 * Turns generic storage and account messages into Google Cloud ones and builds download or upload
 * information from them. Downloads get a signed URL for the bucket object, wrapped for REST
 * download, and uploads get Google Cloud upload information carrying the given stream. Both map
 * the caller's path to an object name through the same converted storage message.
 */
using jalridex.mdcs.common;
using jalridex.mdss.googlecloud;

namespace jalridex.mdss.remediations.googlecloud.service
{
    internal sealed class ObjectInformationBuilder(IPresignedUrlService presignedUrlService) : IObjectInformationBuilder
    {
        /// <summary>
        /// A signed link to the object at this path of the storage's folder.
        /// </summary>
        public async Task<DownloadObjectInformation> CreateSdkDownloadObjectInformation(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage,
            CancellationToken cancellationToken = default)
        {
            var storage = GoogleCloudStorageMessage.From(storageMessage, accountMessage);
            // The URL is signed with the storage's credentials for its bucket, and the
            // cancellation token is only passed through to the signing service.
            var uri = await presignedUrlService.GeneratePreSignedUrl(storage.GoogleCloudCredentials, storage.GoogleCloudSource.BucketName, storage.ObjectName(objectPath),
                cancellationToken).ConfigureAwait(false);
            return new RestDownloadObjectInformation(uri);
        }

        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, AccountMessage accountMessage, Stream uploadStream,
            string uploadLocation)
        {
            var storage = GoogleCloudStorageMessage.From(destinationStorageMessage, accountMessage);
            // The stream is handed over as it is and is neither read nor disposed here.
            return new GoogleCloudObjectUploadInformation(storage, accountMessage, uploadStream, storage.ObjectName(uploadLocation));
        }
    }
}
