using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.consumerEvents;

/// <summary>
/// Event bus routing for messages from discovery to remediation.
/// </summary>
internal static class DiscoveryToRemediationEvents
{
    internal const string ObjectNotScanned = "ObjectNotScannedEvent";

    #region Options

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {
            ObjectNotScanned,
            new EventBusOptions(
                Queue: "object_not_scanned_queue",
                Exchange: "discovery_remediation",
                Type: "direct",
                RoutingKey: "object_not_scanned")
        },
    };

    /// <summary>
    /// Throws KeyNotFoundException for any key besides ObjectNotScanned.
    /// </summary>
    internal static EventBusOptions GetOptions(string key) => Options[key];

    #endregion Options
}
