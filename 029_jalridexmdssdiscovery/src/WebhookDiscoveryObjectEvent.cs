using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

/// <summary>
/// Routed on "event_based_discovery" in the "gateway_discovery" exchange.
/// </summary>
[Serializable]
public sealed class WebHookDiscoveryObjectEvent : EventBusInternalMessage
{
    /// <summary>
    /// The ID of the scan that triggered this discovery
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// Contains information about the discovery <see cref="DiscoveryScope"/>,
    /// the <see cref="DiscoveryType"/> and the <see cref="DiscoveryMode"/>.
    /// Also contains information about the discovery configurations and exclusions.
    /// </summary>
    public required ObjectDiscoveryInformation DiscoveryInformation { get; set; }
}
