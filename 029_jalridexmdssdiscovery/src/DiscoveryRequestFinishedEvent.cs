using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

/// <summary>
/// Published on the "discovery_finished" routing key of the "storage_discovery_discovery" exchange.
/// </summary>
[Serializable]
public sealed class DiscoveryRequestFinishedEvent : EventBusInternalMessage
{
    public DiscoveryRequestFinishedEvent() { }

    [SetsRequiredMembers]
    public DiscoveryRequestFinishedEvent(string scanId, string? scanExecutionId, DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation)
    {
        ScanId = scanId;
        ScanExecutionId = scanExecutionId ?? string.Empty;
        DiscoveryRequestFinishedInformation = discoveryRequestFinishedInformation;
    }

    /// <summary>
    /// The ID of the scan that triggered this discovery
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// The execution ID of the scan
    /// </summary>
    public required string ScanExecutionId { get; set; }
        
    /// <summary>
    /// A <see cref="DiscoveryRequestFinishedEvent"/> is only sent when an entire discovery has finished,
    /// meaning a discovery state equal to <see cref="DiscoveryRequestFinishedBasicState.Completed"/>
    /// or <see cref="DiscoveryRequestFinishedBasicState.Failed"/>
    /// </summary>
    public required DiscoveryRequestFinishedInformation DiscoveryRequestFinishedInformation { get; set; }

    /// <summary>
    /// If the discovery was a root storage or root directory, the <see cref="StartDiscoveryEvent"/> of each folder found inside that root will be stored here
    /// </summary>
    public IEnumerable<StartDiscoveryEvent>? SubFoldersToBePublished { get; set; }
}
