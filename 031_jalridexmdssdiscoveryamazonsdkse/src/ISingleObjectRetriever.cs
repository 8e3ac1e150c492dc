using Amazon.S3;
using Amazon.S3.Model;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal interface ISingleObjectRetriever
{
    /// <summary>
    /// The object under the key, or null when it is absent, a folder or empty.
    /// </summary>
    Task<S3Object?> GetSingleObject(AmazonS3Client amazonClient, AmazonSdkStorageMessage storageMessage, string objectKey,
        CancellationToken cancellationToken = default);
}
