/*
 * Maps event keys to bus settings. Only the discovery-completed key is registered, and it sends on
 * a direct exchange with its own queue and routing key.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

internal static class Events
{
    internal const string DiscoveryCompleted = nameof(DiscoveryCompletedEvent);
    private const string DiscoveryExchange = "discovery";

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {
            DiscoveryCompleted, new EventBusOptions("discovery_completed_queue", DiscoveryExchange, "direct",
                "discovery_completed", new QueueOptions())
        }
    };

    public static EventBusOptions GetOptions(string key)
    {
        // The dictionary indexer throws KeyNotFoundException for any key other than
        // DiscoveryCompleted.
        return Options[key];
    }
}
