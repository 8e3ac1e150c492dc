/*
 * Produces a signed download link for an object that discovery has already found in Azure Blob
 * storage. The generic storage message is cast to its Azure Blob form to reach the container and
 * credentials, the signing service is asked for a URL, and that URL is paired with the object's
 * size as REST download information.
 */
using System;using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdss.discovery;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal sealed class DownloadInformationRetriever : IDownloadInformationRetriever
    {
        private readonly IPresignedUrlService _presignedUrlService;

        public DownloadInformationRetriever(IPresignedUrlService presignedUrlService)
        {
            _presignedUrlService = presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
        }

        /// <summary>
        /// The object's path, without its container, is used as the blob name when signing.
        /// </summary>
        public async Task<DownloadObjectInformation> Get(StorageMessage storageMessage, AccountMessage accountMessage,
            ObjectDownloadMetadata objectDownloadMetadata, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Every failure inside this block surfaces as DownloadInformationRetrieveException
            // with the cause kept as the inner exception, including a storage message of another
            // kind failing the cast; a cancellation seen before the block still throws
            // OperationCanceledException unwrapped.
            try
            {
                var azureBlobStorageMessage = (AzureBlobStorageMessage)storageMessage;
                var presignedUrl =
                    await _presignedUrlService.GeneratePreSignedUrl(AzureBlobHelpers.RemoveContainerFromPath(objectDownloadMetadata.ObjectPath, azureBlobStorageMessage.AzureBlobSource.Container)!,
                            azureBlobStorageMessage.AzureBlobCredentials,
                            azureBlobStorageMessage.AzureBlobSource.Container, cancellationToken)
                        .ConfigureAwait(false);
                var downloadInformation = new RestDownloadObjectInformation(presignedUrl!, objectDownloadMetadata.ObjectSize);
                return downloadInformation;
            }
            catch (Exception ex)
            {
                throw new DownloadInformationRetrieveException("Could not retrieve download information", ex);
            }
        }
    }
}
