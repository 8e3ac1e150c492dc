/*
 * Maps an OSS object summary to the ObjectInformation recorded for a scan.
 */
using Aliyun.OSS;
using jalridex.mdss.alibaba;
using jalridex.mdcs.common;
namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class ObjectEntryHandler : IObjectEntryHandler
{
    public ObjectInformation CreateObjectInformation(OssObjectSummary alibabaObject, string scanId, string? objectId = null)
    {
        // For key docs/a/report.pdf, the name is report.pdf, the path is the whole key and the
        // metadata holds the directory from Path.GetDirectoryName. A null key yields empty
        // strings, and LastModified converted to UTC fills both time fields.
        return new ObjectInformation(scanId,
            Path.GetFileName(alibabaObject.Key ?? string.Empty),
            alibabaObject.Key ?? string.Empty,
            alibabaObject.ETag,
            alibabaObject.Size,
            JsonParser<AlibabaCloudObjectStorageMetadata>.Serialize(
                new AlibabaCloudObjectStorageMetadata(Path.GetDirectoryName(alibabaObject.Key) ?? string.Empty)) ?? string.Empty,
            alibabaObject.LastModified.ToUniversalTime(),
            alibabaObject.LastModified.ToUniversalTime(),
            objectId);
    }
}
