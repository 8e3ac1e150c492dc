using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

/// <summary>
/// RPC "request_test_storage_connection_{protocol}" on "discovery_storage_discovery": asks the
/// protocol's discovery worker to test a storage's credentials. Metadata are serialized messages.
/// </summary>
[Serializable]
public sealed class RequestTestStorageConnectionRpcEvent : EventBusInternalMessage
{
    public required TestStorageConnectionInformation TestStorageConnectionInformation { get; set; }
    public required string StorageMetadata { get; set; }
    public string? AccountMetadata { get; set; }
}
