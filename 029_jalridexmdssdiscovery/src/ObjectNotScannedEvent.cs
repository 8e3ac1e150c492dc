using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

/// <summary>
/// Published on the "object_not_scanned" routing key of the "discovery_remediation" exchange.
/// </summary>
[Serializable]
public sealed class ObjectNotScannedEvent : EventBusInternalMessage
{
    /// <summary>
    /// Object id of the file/folder not scanned
    /// </summary>
    public required string ObjectId { get; set; }
}
