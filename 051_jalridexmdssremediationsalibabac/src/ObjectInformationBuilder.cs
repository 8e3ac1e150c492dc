/*
 * Builds the download and upload descriptions that the Alibaba Cloud operations use; both address
 * an object by the key the storage's ObjectKey gives for a path.
 */
using jalridex.mdcs.common;
using jalridex.mdss.alibaba;

namespace jalridex.mdss.remediations.alibabacloud.service
{
    internal sealed class ObjectInformationBuilder(IPresignedUrlService presignedUrlService) : IObjectInformationBuilder
    {
        /// <summary>
        /// A presigned link to the object at this path of the storage's folder.
        /// </summary>
        public async Task<DownloadObjectInformation> CreateSdkDownloadObjectInformation(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage,
            CancellationToken cancellationToken = default)
        {
            var storage = AlibabaCloudStorageMessage.From(storageMessage, accountMessage);
            // The presigned URL lets the download go through a REST downloader that receives only
            // the URL and not the storage's credentials.
            var uri = await presignedUrlService.GeneratePreSignedUrl(storage.AlibabaCloudCredentials, storage.AlibabaCloudSource.BucketName, storage.ObjectKey(objectPath))
                .ConfigureAwait(false);
            return new RestDownloadObjectInformation(uri);
        }

        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, AccountMessage accountMessage, Stream uploadStream,
            string uploadLocation)
        {
            var storage = AlibabaCloudStorageMessage.From(destinationStorageMessage, accountMessage);
            // The key is resolved here, so Upload uses ObjectKey as given; the account also
            // travels separately because Upload applies it again with WithAccount.
            return new AlibabaCloudObjectUploadInformation(storage, accountMessage, uploadStream, storage.ObjectKey(uploadLocation));
        }
    }
}
