using System.Collections.Generic;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Queue and routing settings for messages the gateway publishes to the load balancers.
    /// </summary>
    internal static class GatewayToLoadBalancerEvents
    {
        /// <summary>
        /// The key equals the constant's name; CorePoolUpdatedEvent is the message sent with it.
        /// </summary>
        internal const string CorePoolUpdated = nameof(CorePoolUpdated);
        /// <summary>
        ///  This method will return the corresponding EventBusOptions object from Options Dictionary.
        /// </summary>
        /// <param name="key"></param>
        /// <returns> EventBusOptions object for the key</returns>
        internal static EventBusOptions GetOptions(string key)
        {
            // Throws KeyNotFoundException for any key other than CorePoolUpdated.
            return Options[key];
        }
        
        /// <summary>
        /// Pairs the request name to its appropriate setup options 
        /// </summary>
        private static readonly Dictionary<string, EventBusOptions> Options = new()
        {
            { CorePoolUpdated, new EventBusOptions(queueName: "core_pool_updated_queue", exchange: "gateway_load_balancer", exchangeType: "direct", routingKey: "core_pool_updated") }
        };
    }
}
