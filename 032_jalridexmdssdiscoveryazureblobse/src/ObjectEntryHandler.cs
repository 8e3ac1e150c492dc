/*
 * Maps an Azure BlobItem to the common ObjectInformation record: name, path, ETag, size and times
 * come from BlobItem helper extensions, and the blob type is stored as serialized JSON metadata.
 */
using Azure.Storage.Blobs.Models;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdss.discovery;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal sealed class ObjectEntryHandler : IObjectEntryHandler
    {
        public ObjectInformation CreateObjectInformation(BlobItem blobItem, string scanId, string containerName,
            string objectId = default)
        {
            // A blob with no reported type gets the enum's default value instead of failing.
            var objectMetadata = new AzureBlobObjectStorageMetadata(blobItem.Properties.BlobType ?? default);
            // A null serialization result becomes an empty string, so the metadata field is never
            // null.
            return new ObjectInformation(scanId, blobItem.GetBlobShortName(), blobItem.GetPath(containerName),
                blobItem.TrimmedETag(), blobItem.GetSize(),
                JsonParser<AzureBlobObjectStorageMetadata>.Serialize(objectMetadata, null) ?? string.Empty,
                blobItem.GetCreatedTime(), blobItem.GetLastModifiedTime(),
                objectId);
        }
    }
}
