/*
 * Request to run a discovery. The scan, storage, account and workflow metadata are strings, plus
 * discovery information and a retry count that starts at 0.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class RequestDiscoveryEvent : EventBusInternalMessage
{
    public required string ScanMetadata { get; set; }
    public required string StorageMetadata { get; set; }
    public required string AccountMetadata { get; set; }
    public required string WorkflowMetadata { get; set; }
    public required DiscoveryInformation DiscoveryInformation { get; set; }
    public int RetryCount { get; set; }
}
