/*
 * Looks up one object by its exact key with a single listing request filtered by a prefix. It
 * returns the object's summary, or null when there is no exact match or when
 * ShouldIgnoreEmptyObject flags the object, which is also logged. Failures of the listing are
 * rethrown as ObjectDiscoveryException.
 */
using Aliyun.OSS;
using jalridex.mdss.alibaba;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class SingleObjectRetriever : ISingleObjectRetriever
{
    public OssObjectSummary? GetSingleObject(OssClient alibabaOssClient, AlibabaCloudStorageMessage storageMessage, string objectKey)
    {
        try
        {
            // Only the entries of this one response are searched. The key must match ordinally, so
            // folder entries and longer keys that share the prefix are skipped.
            var result = alibabaOssClient.ListObjects(new ListObjectsRequest(storageMessage.AlibabaCloudSource.BucketName)
            {
                Prefix = PathHelper.PrefixPath(storageMessage.AlibabaCloudSource.FolderLocation!, objectKey)
            }).ObjectSummaries.FirstOrDefault(o => !o.Key.IsFolder() && string.Equals(o.Key, objectKey, StringComparison.Ordinal));

            if (result is null)
            {
                return null;
            }

            if (result.Size.ShouldIgnoreEmptyObject())
            {
                LogError(storageMessage, result, "because it is empty");
                return null;
            }

            return result;
        }
        catch (Exception exception)
        {
            throw new ObjectDiscoveryException($"Unable to retrieve object with key {objectKey}", exception);
        }
    }

    private static void LogError(StorageMessage storageMessage, OssObjectSummary storageObject, string failedReason)
    {
        var storageLog = storageMessage.GetLogInfo();
        var objectLog = storageObject.GetLogInfo();

        // The object's arguments come first because the object template precedes the storage
        // template in the message.
        Serilog.Log.Error(
            $"Failed to retrieve object {objectLog.Template} from storage {storageLog.Template} {failedReason}",
            objectLog.DataObjects.Concat(storageLog.DataObjects).ToArray());
    }
}
