using System.Text.Json.Serialization;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Discovery information used when discovering files in storage.
/// </summary>
[Serializable]
public sealed class StorageDiscoveryInformation
{
    /// <summary>
    /// The discovery mode.
    /// </summary>
    public DiscoveryMode DiscoveryMode { get; set; }

    /// <summary>
    /// The storage protocol type.
    /// </summary>
    public StorageProtocolType StorageProtocolType { get; set; }

    /// <summary>
    /// The scan partition.
    /// </summary>
    public string? ScanPartition { get; set; }

    /// <summary>
    /// The deserializer binds the storageProtocolType parameter by name. DiscoveryMode starts as
    /// Storage here, and any DiscoveryMode or ScanPartition in the JSON is applied after
    /// construction.
    /// </summary>
    [JsonConstructor]
    public StorageDiscoveryInformation(StorageProtocolType storageProtocolType)
    {
        StorageProtocolType = storageProtocolType;
        DiscoveryMode = DiscoveryMode.Storage;
    }
}
