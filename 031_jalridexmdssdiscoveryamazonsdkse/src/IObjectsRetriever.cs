using Amazon.S3;
using Amazon.S3.Model;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal interface IObjectsRetriever
{
    /// <summary>
    /// One tuple per listing page: the objects kept by the filters and the subfolder prefixes.
    /// </summary>
    IAsyncEnumerable<(IEnumerable<S3Object>, IEnumerable<string>)> GetObjectsRecursive(AmazonS3Client amazonClient,
        AmazonSdkStorageMessage storageMessage, DiscoveryInformation discoveryInformation, CancellationToken cancellationToken);
}
