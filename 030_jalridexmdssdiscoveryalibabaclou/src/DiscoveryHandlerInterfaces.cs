/*
 * Contracts for Alibaba Cloud OSS discovery. Objects are fetched from a bucket either as a lazy
 * sequence of batches or one key at a time, and each summary is then turned into ObjectInformation
 * for a scan or reported as finished or failed.
 */
using Aliyun.OSS;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal interface IObjectDiscoveredHandler
{
    Task HandleObjectDiscoveryFinished(OssObjectSummary alibabaObject, AlibabaCloudStorageMessage storageMessage, ScanMessage scanMessage,
        ObjectDiscoveryType objectDiscoveryType, string? objectId = null, CancellationToken cancellationToken = default);

    Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation,
        ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason, CancellationToken cancellationToken = default);
}

internal interface IObjectEntryHandler
{
    ObjectInformation CreateObjectInformation(OssObjectSummary alibabaObject, string scanId, string? objectId = null);
}

internal interface IObjectsRetriever
{
    /// <summary>
    /// Each item pairs a batch of object summaries with the common prefixes returned alongside
    /// them, and the caller can stop enumerating at any batch.
    /// </summary>
    IEnumerable<(IEnumerable<OssObjectSummary> objectSummaries, IEnumerable<string> commonPrefixes)> GetObjectsRecursive(OssClient alibabaOssClient,
        AlibabaCloudStorageMessage storageMessage, DiscoveryInformation discoveryInformation, CancellationToken cancellationToken);
}

internal interface ISingleObjectRetriever
{
    OssObjectSummary? GetSingleObject(OssClient alibabaOssClient, AlibabaCloudStorageMessage storageMessage, string objectKey);
}
