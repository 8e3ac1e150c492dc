/*
 * RPC request for one object's download information. It names the storage by ID instead of
 * carrying its metadata.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class RequestObjectDownloadInformationRpcEvent : EventBusInternalMessage
{
    public required string StorageId { get; set; }
    public required string ObjectPath { get; set; }
    public required string ObjectStorageMetadata { get; set; }
    public required long ObjectSize { get; set; }
    public string? RepositoryId { get; set; }
}
