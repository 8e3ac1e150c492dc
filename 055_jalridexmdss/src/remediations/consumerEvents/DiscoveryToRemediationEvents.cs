/*
 * Maps event names to bus routing options. Only the not-scanned event is registered, bound to a
 * direct exchange with its own queue and routing key.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.consumerEvents;

internal static class DiscoveryToRemediationEvents
{
    internal const string ObjectNotScanned = "ObjectNotScannedEvent";

    #region Options

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {
            ObjectNotScanned,
            new EventBusOptions(
                queueName: "object_not_scanned_queue",
                exchange: "discovery_remediation",
                exchangeType: "direct",
                routingKey: "object_not_scanned")
        },
    };

    /// <summary>
    /// Plain dictionary indexer, so an unregistered key throws KeyNotFoundException.
    /// </summary>
    internal static EventBusOptions GetOptions(string key) => Options[key];

    #endregion Options
}
