using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The event to start the discovery of a scan.
/// </summary>
[Serializable]
internal sealed class StartDiscoveryEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The ID of the scan to discover files for.
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// The discovery information required when discovering files in storage.
    /// </summary>
    public required StorageDiscoveryInformation DiscoveryInformation { get; set; }
}
