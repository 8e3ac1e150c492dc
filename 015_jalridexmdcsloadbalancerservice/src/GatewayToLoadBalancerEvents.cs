/*
 * Holds the event bus routing for the core-pool-updated event sent to this service, keyed by the
 * event's name constant and set up as a direct exchange.
 */
using jalridex.mdss.eventbus.common;
using System.Collections.Generic;

namespace jalridex.mdcs.load.balancer.service
{
    internal static class GatewayToLoadBalancerEvents
    {
        internal const string CorePoolUpdated = "CorePoolUpdated";

        private static readonly Dictionary<string, EventBusOptions> Options = new()
        {
            { CorePoolUpdated,
                new EventBusOptions(queueName: "core_pool_updated_queue",
                exchange: "gateway_load_balancer",
                exchangeType: "direct",
                routingKey: "core_pool_updated")}
        };

        /// <summary>
        /// Only CorePoolUpdated is a valid key; any other makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        internal static EventBusOptions GetOptions(string key) =>
            Options[key];
    }
}
