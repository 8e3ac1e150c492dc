using System.Collections.Generic;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Class that provides the events info for publishing to Discovery or to receive RPC responses from Discovery.
    /// Each class represents an object of type EventBusOptions.
    /// </summary>
    internal static class GatewayToDiscoveryEvents
    {
        /// <summary>
        /// These keys use nameof, so the key equals the constant's own name.
        /// </summary>
        internal const string StartSingleObjectDiscovery = nameof(StartSingleObjectDiscovery);
        internal const string WebHookDiscoveryObject = nameof(WebHookDiscoveryObject);


        /// <summary>
        /// These keys use explicit strings ending in "Event". Renaming the constant leaves the key
        /// unchanged.
        /// </summary>
        internal const string StartDiscovery = "StartDiscoveryEvent";

        internal const string TestStorageConnection = "TestStorageConnectionEvent";

        /// <summary>
        ///  This method will return the corresponding EventBusOptions object from Options Dictionary.
        /// </summary>
        /// <param name="key"></param>
        /// <returns> EventBusOptions object for the key</returns>
        public static EventBusOptions GetOptions(string key)
        {
            // Throws KeyNotFoundException for any key not in Options. Every constant declared
            // above has an entry.
            return Options[key];
        }

        /// <summary>
        /// All discovery routes use a direct exchange, so a message reaches only the queue bound
        /// with the exact routing key.
        /// </summary>
        private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
        {
            return new EventBusOptions(queueName: queueName, exchange: exchange, exchangeType: "direct", routingKey: routingKey);
        }

        /// <summary>
        /// Each key maps to its own queue and routing key on the shared "gateway_discovery"
        /// exchange. A new constant needs an entry here, or GetOptions throws for it.
        /// </summary>
        private static readonly Dictionary<string, EventBusOptions> Options = new Dictionary<string, EventBusOptions>
        {
            {StartSingleObjectDiscovery,
                GetDirectEventBusOptions(queueName: "start_single_object_discovery_queue", exchange: "gateway_discovery", routingKey: "start_single_object_discovery")
            },
            {StartDiscovery,
                GetDirectEventBusOptions(queueName: "start_discovery_queue", exchange: "gateway_discovery", routingKey: "start_discovery")
            },
            {WebHookDiscoveryObject,
                GetDirectEventBusOptions(queueName: "event_based_discovery_queue", exchange: "gateway_discovery", routingKey: "event_based_discovery")
            },
            // Test Storage Connection
            { TestStorageConnection, GetDirectEventBusOptions(queueName: "test_storage_connection_queue", exchange: "gateway_discovery", routingKey: "test_storage_connection")}
        };
    }
}
