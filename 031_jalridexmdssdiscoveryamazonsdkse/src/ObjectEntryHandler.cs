/*
 * Maps one S3 listing entry to the object information record, passing the scan id and the optional
 * object id through.
 */
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class ObjectEntryHandler : IObjectEntryHandler
{
    /// <summary>
    /// Key "docs/q.pdf" gives name "q.pdf", path "docs/q.pdf" and parent folder "docs" in the
    /// serialized metadata; a null key gives an empty name and path. LastModified, converted to
    /// UTC, fills both timestamp fields.
    /// </summary>
    public ObjectInformation CreateObjectInformation(S3Object s3Object, string scanId, string? objectId = null) =>
        new ObjectInformation(
            scanId,
            Path.GetFileName(s3Object.Key ?? string.Empty),
            s3Object.Key ?? string.Empty,
            s3Object.TrimmedETag(),
            s3Object.Size,
            JsonParser<AmazonSdkObjectStorageMetadata>.Serialize(new AmazonSdkObjectStorageMetadata { ParentFolderPath = Path.GetDirectoryName(s3Object.Key) }) ?? string.Empty,
            s3Object.LastModified.ToUniversalTime(),
            s3Object.LastModified.ToUniversalTime(),
            objectId);
}
