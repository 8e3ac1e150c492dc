/*
 * Looks up one S3 object by listing the bucket with its key as prefix, and returns null when no
 * key matches exactly, the key names a folder, or the size check ignores the object.
 */
using Amazon.S3;
using Amazon.S3.Model;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class SingleObjectRetriever : ISingleObjectRetriever
{
    public async Task<S3Object?> GetSingleObject(AmazonS3Client amazonClient, AmazonSdkStorageMessage storageMessage, string objectKey,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A listing by the key as prefix gives the object with the same fields a regular listing gives.
        var response = await amazonClient.ListObjectsV2Async(new ListObjectsV2Request
        {
            BucketName = storageMessage.AmazonSdkSource.BucketName,
            Prefix = objectKey
        }, cancellationToken).ConfigureAwait(false);
        // A prefix listing also returns longer keys, such as "a/b.txt2" for the key "a/b.txt", so
        // only an exact key match counts.
        var s3Object = response.S3Objects?.FirstOrDefault(o => o.Key == objectKey);
        return s3Object is null || ObjectHelper.IsFolder(s3Object.Key) || DiscoveredObjectHelper.ShouldIgnoreEmptyObject(s3Object.Size) ? null : s3Object;
    }
}
