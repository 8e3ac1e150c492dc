/*
 * Turns a stored object's path and size into download information that holds a presigned URL. The
 * storage message is cast to its Google Cloud form, and a URL is generated for the object path in
 * that message's bucket. Any failure along the way is rethrown as a single exception type.
 */
using jalridex.mdcs.common;
using jalridex.mdss.googlecloud;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.googlecloud.service
{
    internal sealed class DownloadInformationRetriever : IDownloadInformationRetriever
    {
        private readonly IPresignedUrlService _presignedUrlService;

        public DownloadInformationRetriever(IPresignedUrlService presignedUrlService)
        {
            _presignedUrlService = presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
        }


        public async Task<DownloadObjectInformation> Get(StorageMessage storageMessage, AccountMessage accountMessage,
            ObjectDownloadMetadata objectDownloadMetadata, CancellationToken cancellationToken = default)
        {
            // This check sits outside the try, so a token that is already cancelled surfaces as
            // OperationCanceledException rather than the wrapped exception.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // A storage message of another type fails this cast, and the catch below reports
                // it like any other failure.
                var googleCloudStorageMessage = (GoogleCloudStorageMessage)storageMessage;
                return new RestDownloadObjectInformation(await _presignedUrlService.GeneratePreSignedUrl(
                    googleCloudStorageMessage.GoogleCloudStorageCredentials,
                    googleCloudStorageMessage.GoogleCloudStorageSource.BucketName, objectDownloadMetadata.ObjectPath, 
                    cancellationToken).ConfigureAwait(false), objectDownloadMetadata.ObjectSize);
            }
            catch (Exception exception)
            {
                // Everything thrown inside the try is wrapped here, including a cancellation
                // raised during URL generation.
                throw new DownloadInformationRetrieveException("Could not retrieve download information", exception);
            }
        }
    }
}
