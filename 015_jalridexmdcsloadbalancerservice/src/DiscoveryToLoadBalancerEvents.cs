/*
 * Holds the event bus routing for the object-discovered event: queue, exchange and routing key,
 * set up as a direct exchange and looked up by the event's name constant.
 */
using jalridex.mdss.eventbus.common;
using System.Collections.Generic;

namespace jalridex.mdcs.load.balancer.service
{
    internal static class DiscoveryToLoadBalancerEvents
    {
        internal const string ObjectDiscovered = "ObjectDiscoveredEvent";

        private static readonly Dictionary<string, EventBusOptions> Options = new()
        {
            [ObjectDiscovered] = GetDirectEventBusOptions(
                queueName: "object_discovered_queue",
                exchange: "discovery_load_balancer",
                routingKey: "object_discovered")
        };

        /// <summary>
        /// Any key other than ObjectDiscovered makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        internal static EventBusOptions GetOptions(string key) =>
            Options[key];

        /// <summary>
        /// Fixes the exchange type to direct, so messages reach only queues bound with exactly this
        /// routing key.
        /// </summary>
        private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange,
            string routingKey) =>
            new(queueName: queueName,
                exchange: exchange,
                exchangeType: "direct",
                routingKey: routingKey);
    }
}
