/*
 * RPC request to build download information for one object from its path, size, protocol and
 * metadata. The storage, account and object-storage metadata are carried as plain strings.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class GenerateDownloadObjectInformationRpcEvent : EventBusInternalMessage
{
    public required string ObjectPath { get; set; }
    public required string StorageMessage { get; set; }
    public required string AccountMetadata { get; set; }
    public required string ObjectStorageMetadata { get; set; }
    public required StorageProtocolType ProtocolType { get; set; }
    public required long ObjectSize { get; set; }
    public string? RepositoryId { get; set; }
}
