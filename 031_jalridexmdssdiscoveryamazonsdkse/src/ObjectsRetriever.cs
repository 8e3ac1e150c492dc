/*
 * Pages through an S3 listing for one prefix and yields each page's files with its subfolder
 * prefixes, so the caller can queue each subfolder as a separate request. Folder marker keys and
 * objects rejected by size are dropped before they are yielded.
 */
using System.Runtime.CompilerServices;
using Amazon.S3;
using Amazon.S3.Model;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class ObjectsRetriever : IObjectsRetriever
{
    /// <summary>
    /// Lists one folder level per page ("/" delimiter); subfolders come back as prefixes so that each
    /// is discovered by its own request.
    /// </summary>
    public async IAsyncEnumerable<(IEnumerable<S3Object>, IEnumerable<string>)> GetObjectsRecursive(AmazonS3Client amazonClient,
        AmazonSdkStorageMessage storageMessage, DiscoveryInformation discoveryInformation,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var prefix = discoveryInformation.GetPrefix(storageMessage);
        var request = new ListObjectsV2Request
        {
            BucketName = storageMessage.AmazonSdkSource.BucketName,
            Prefix = prefix.Length == 0 || prefix.EndsWith('/') ? prefix : prefix + "/",
            Delimiter = "/"
        };

        ListObjectsV2Response response;
        do
        {
            response = await amazonClient.ListObjectsV2Async(request, cancellationToken).ConfigureAwait(false);
            // A null object list counts as empty; folder marker keys and objects that
            // ShouldIgnoreEmptyObject rejects by size are left out.
            var objects = (response.S3Objects ?? []).Where(o => !ObjectHelper.IsFolder(o.Key) && !DiscoveredObjectHelper.ShouldIgnoreEmptyObject(o.Size)).ToList();
            yield return (objects, response.CommonPrefixes?.ToList() ?? []);
            // The same request object is reused with the next continuation token, and the loop
            // ends once a response is not truncated.
            request.ContinuationToken = response.NextContinuationToken;
        } while (response.IsTruncated);
    }
}
