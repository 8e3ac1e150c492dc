/*
 * Turns a storage message and object metadata into download information by casting the message to
 * its Azure Files form and asking the presigned URL service for a URL to the object's path. It
 * then wraps that URL with the object's size. Any failure, including a failed cast or a URL that
 * cannot be parsed, is rethrown as DownloadInformationRetrieveException with the original error
 * inside.
 */
using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;

namespace jalridex.mdss.discovery.azurefiles.service;

internal sealed class DownloadInformationRetriever : IDownloadInformationRetriever
{
    private readonly IPresignedUrlService _presignedUrlService;

    public DownloadInformationRetriever(IPresignedUrlService presignedUrlService)
    {
        _presignedUrlService = presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
    }

    public async Task<DownloadObjectInformation> Get(StorageMessage storageMessage, AccountMessage accountMessage, ObjectDownloadMetadata objectDownloadMetadata, CancellationToken cancellationToken = default)
    {
        // This check sits outside the try, so an early cancellation escapes unwrapped; a
        // cancellation during the URL request is wrapped like any other error.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            AzureFilesStorageMessage azureFilesStorageMessage = (AzureFilesStorageMessage)storageMessage;
            string url = await _presignedUrlService.GeneratePreSignedUrl(azureFilesStorageMessage.AzureFilesCredentials, objectDownloadMetadata.ObjectPath, cancellationToken)
                .ConfigureAwait(false);

            return new RestDownloadObjectInformation(new Uri(url), objectDownloadMetadata.ObjectSize);
        }
        catch (Exception e)
        {
            throw new DownloadInformationRetrieveException("Could not retrieve download information", e);
        }
    }
}
