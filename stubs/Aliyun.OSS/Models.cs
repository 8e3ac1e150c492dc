// Stands in for the Alibaba Cloud OSS SDK's request, result and error types that the parts use.
namespace Aliyun.OSS;

public class Bucket(string name)
{
    public string Name { get; } = name;
}

public class ListObjectsRequest(string bucketName)
{
    public string BucketName { get; set; } = bucketName;
    public string? Prefix { get; set; }
    public string? Marker { get; set; }
    public string? Delimiter { get; set; }
    public int? MaxKeys { get; set; }
}

/// <summary>
/// Unlike the SDK's ObjectListing, this one does not carry back the request's Prefix, Marker,
/// Delimiter or MaxKeys.
/// </summary>
public class ObjectListing(string bucketName)
{
    internal List<OssObjectSummary> ObjectSummaryList { get; } = [];
    internal List<string> CommonPrefixList { get; } = [];

    public string BucketName { get; } = bucketName;
    public IEnumerable<OssObjectSummary> ObjectSummaries => ObjectSummaryList;
    public IEnumerable<string> CommonPrefixes => CommonPrefixList;
    public string? NextMarker { get; internal set; }
    public bool IsTruncated { get; internal set; }
}

public class OssObjectSummary
{
    public string BucketName { get; internal set; } = string.Empty;
    public string Key { get; internal set; } = string.Empty;
    public string ETag { get; internal set; } = string.Empty;
    public long Size { get; internal set; }
    public DateTime LastModified { get; internal set; }
}

public class OssException(string errorCode, string message) : Exception(message)
{
    public string ErrorCode { get; } = errorCode;
}

public class PutObjectResult
{
    public string ETag { get; internal set; } = string.Empty;
}

public class DeleteObjectResult
{
}

public class OssObject : IDisposable
{
    public string BucketName { get; internal set; } = string.Empty;
    public string Key { get; internal set; } = string.Empty;
    public Stream Content { get; internal set; } = Stream.Null;

    public void Dispose() => Content.Dispose();
}
