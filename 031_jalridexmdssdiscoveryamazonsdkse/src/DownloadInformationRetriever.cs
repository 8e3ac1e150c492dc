/*
 * Produces download information for one object: a presigned URL for its key in the storage's
 * bucket, paired with the object's size. The generic storage message must be the Amazon SDK type.
 * Every failure, including a failed cast or a cancelled URL request, is rethrown as
 * DownloadInformationRetrieveException, so callers handle a single exception type.
 */
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.amazonsdk.service;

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
            // A storage message of any other type throws InvalidCastException here, which the
            // catch below wraps.
            var storageInfo = (AmazonSdkStorageMessage)storageMessage;

            var downloadInformation =
                new RestDownloadObjectInformation(await _presignedUrlService.GeneratePreSignedUrl(
                        storageInfo.AmazonSdkCredentials,
                        storageInfo.AmazonSdkSource.BucketName,
                        objectDownloadMetadata.ObjectPath,
                        cancellationToken)
                    .ConfigureAwait(false), objectDownloadMetadata.ObjectSize);

            return downloadInformation;
        }
        catch (Exception e)
        {
            throw new DownloadInformationRetrieveException("Could not retrieve download information", e);
        }
    }
}
