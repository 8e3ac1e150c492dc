using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

/// <summary>
/// Queue base names for discovery hosts when Central fanout is on (same constants as Core).
/// </summary>
[ExcludeFromCodeCoverage(Justification =
    "Static queue wiring constants and EventBusOptions factory calls; no business logic to test.")]
internal static class DiscoveryCentralFanoutQueues
{
    /// <summary>
    /// Base names only; the fanout option factories derive the actual queue names from them.
    /// </summary>
    internal const string StopDiscoveryCentralBaseQueueName = "stop_discovery_central";
    internal const string ReconfigureTelemetryDiscoveryBaseQueueName = "reconfigure_telemetry_discovery";

    /// <summary>
    /// Each discovery host subscribes to scan stopped and telemetry reconfiguration fanout events.
    /// </summary>
    internal static IReadOnlyList<EventBusOptions> GetSubscriberOptions() =>
    [
        ScanEvents.GetScanStoppedFanoutEventOptions(StopDiscoveryCentralBaseQueueName),
        DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetryDiscoveryBaseQueueName)
    ];
}
