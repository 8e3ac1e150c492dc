/*
 * Maps a discovered SMB object to the object information record for a scan. Dates are converted to
 * UTC, and the storage metadata is serialized JSON built from the object's directory, which is
 * empty when the path has none.
 */
using jalridex.mdcs.common;
using jalridex.mdss.grpc.client;
using jalridex.mdss.discovery;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class ObjectEntryHandler : IObjectEntryHandler
{
    public ObjectInformation CreateObjectInformation(SmbObject storageObject, string scanId, string? objectId = null)
    {
        return new ObjectInformation(scanId, storageObject.Name, storageObject.Path, storageObject.Hash, storageObject.Size, JsonParser<SmbObjectStorageMetadata>.Serialize(new SmbObjectStorageMetadata(Path.GetDirectoryName(storageObject.Path) ?? string.Empty)) ?? string.Empty, storageObject.CreatedDate.ToUniversalTime(), storageObject.LastModifiedDate.ToUniversalTime(), objectId);
    }
}
