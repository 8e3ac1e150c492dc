/*
 * Turns a storage message and an object path into download information. It asks the presigned URL
 * service for a URL to the object in the storage's bucket and pairs that URL with the object size.
 * Any failure after the cancellation check is rethrown as DownloadInformationRetrieveException.
 */
using jalridex.mdcs.common;
using jalridex.mdss.alibaba;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class DownloadInformationRetriever : IDownloadInformationRetriever
{
    private readonly IPresignedUrlService _presignedUrlService;

    public DownloadInformationRetriever(IPresignedUrlService presignedUrlService)
    {
        _presignedUrlService = presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
    }

    public async Task<DownloadObjectInformation> Get(StorageMessage storageMessage, AccountMessage accountMessage, ObjectDownloadMetadata objectDownloadMetadata, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // A storage message of another type makes this cast throw InvalidCastException, which
            // the catch below wraps like any other failure.
            var alibabaStorageMessage = (AlibabaCloudStorageMessage)storageMessage;
            return new RestDownloadObjectInformation(await _presignedUrlService.GeneratePreSignedUrl(alibabaStorageMessage.AlibabaCloudCredentials,
                alibabaStorageMessage.AlibabaCloudSource.BucketName, objectDownloadMetadata.ObjectPath).ConfigureAwait(false), objectDownloadMetadata.ObjectSize);
        }
        catch (Exception exception)
        {
            throw new DownloadInformationRetrieveException("Could not retrieve download information", exception);
        }
    }
}
