/*
 * Lists one folder level of the storage's bucket, page by page, as a lazy sequence. Each page
 * yields its object summaries, minus folders and ignored empty objects, together with its common
 * prefixes. No request is sent until the caller starts enumerating.
 */
using Aliyun.OSS;
namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class ObjectsRetriever : IObjectsRetriever
{
    //https://www.alibabacloud.com/help/en/object-storage-service/latest/listobjects
    public IEnumerable<(IEnumerable<OssObjectSummary> objectSummaries, IEnumerable<string> commonPrefixes)>
        GetObjectsRecursive(OssClient alibabaOssClient, AlibabaCloudStorageMessage storageMessage,
            DiscoveryInformation discoveryInformation,
            CancellationToken cancellationToken)
    {
        var listRequest = CreateListObjectsRequest(storageMessage, discoveryInformation);

        ObjectListing response;
        do
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Each page holds at most 1000 entries. For example, 2500 objects with no subfolders
            // take three requests; Marker is set to NextMarker before each yield, and the loop
            // ends once a response is not truncated.
            response = alibabaOssClient.ListObjects(listRequest);

            // This filter is deferred and only runs when the caller enumerates the page's
            // summaries.
            var objectSummaries = response.ObjectSummaries.Where(o => !o.Key.IsFolder() && !o.Size.ShouldIgnoreEmptyObject());
            var commonPrefixes = response.CommonPrefixes;

            listRequest.Marker = response.NextMarker;

            yield return (objectSummaries, commonPrefixes);
        } while (response.IsTruncated);
    }

    private static ListObjectsRequest CreateListObjectsRequest(AlibabaCloudStorageMessage storageMessage,
        DiscoveryInformation discoveryInformation)
    {
        const int maxKeyResult = 1000;
        // The folder is listed as "folder/", so that "folder-other.txt" and "folder2/" stay out.
        var prefix = discoveryInformation.GetPrefix(storageMessage);

        return new ListObjectsRequest(storageMessage.AlibabaCloudSource.BucketName)
        {
            MaxKeys = maxKeyResult,
            Delimiter = "/",
            Prefix = string.IsNullOrEmpty(prefix) || prefix.EndsWith('/') ? prefix : prefix + "/"
        };
    }
}
