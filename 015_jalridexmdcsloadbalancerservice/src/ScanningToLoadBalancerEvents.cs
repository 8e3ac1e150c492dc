/*
 * Holds the event bus routing for the two events between the load balancer and scanning, object
 * ready for scan and MetaDefender core unavailable, each on its own direct exchange and queue.
 */
using jalridex.mdss.eventbus.common;
using System.Collections.Generic;

namespace jalridex.mdcs.load.balancer.service
{
    internal static class ScanningToLoadBalancerEvents
    {
        internal const string ObjectReadyForScan = "ObjectReadyForScanEvent";
        /// <summary>
        /// The constant is the dictionary key, so senders and receivers that use it get matching
        /// routing.
        /// </summary>
        internal const string MetaDefenderCoreUnavailable = "MetaDefenderCoreUnavailableEvent";

        private static readonly Dictionary<string, EventBusOptions> Options = new()
        {
            [ObjectReadyForScan] = new EventBusOptions(
                queueName: "object_ready_for_scan_queue",
                exchange: "load_balancer_scanning",
                exchangeType: "direct",
                routingKey: "object_ready_for_scan"),
            [MetaDefenderCoreUnavailable] = new EventBusOptions(
                queueName: "meta_defender_core_unavailable_queue",
                exchange: "scanning_load_balancer",
                exchangeType: "direct",
                routingKey: "meta_defender_core_unavailable")
        };

        /// <summary>
        /// Only the two constants above are valid keys; any other makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        internal static EventBusOptions GetOptions(string key) =>
            Options[key];
    }
}
