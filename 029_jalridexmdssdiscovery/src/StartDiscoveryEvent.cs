using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

/// <summary>
/// Published on "start_discovery" in the discovery exchange; DiscoveryRequestFinishedEvent also
/// nests these for subfolders.
/// </summary>
[Serializable]
public sealed class StartDiscoveryEvent : EventBusInternalMessage
{
    public StartDiscoveryEvent() { }

    [SetsRequiredMembers]
    public StartDiscoveryEvent(string scanId, DiscoveryInformation discoveryInformation)
    {
        ScanId = scanId;
        DiscoveryInformation = discoveryInformation;
    }

    /// <summary>
    /// The ID of the scan that triggered this discovery
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// Contains information about the discovery <see cref="DiscoveryScope"/>,
    /// the <see cref="DiscoveryType"/> and the <see cref="DiscoveryMode"/>.
    /// Also contains information about the discovery configurations and exclusions.
    /// </summary>
    public required DiscoveryInformation DiscoveryInformation { get; set; }

    /// <summary>
    /// Any additional property available on the workflow should be stored on this property,
    /// which needs to be sent as <see cref="DiscoveryInformation.AdditionalProperties"/>
    /// </summary>
    public string? AdditionalProperties { get; set; }
}
