using System.Collections.Generic;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Queue and routing settings for messages the gateway publishes to the job dispatcher.
    /// </summary>
    internal static class GatewayToJobDispatcherEvents
    {
        /// <summary>
        /// The key equals the constant's name; LicenseValidationEvent is the message sent with it.
        /// </summary>
        public const string LicenseValidation = nameof(LicenseValidation);

        /// <summary>
        ///  This method will return the corresponding EventBusOptions object from Options Dictionary.
        /// </summary>
        /// <param name="key"></param>
        /// <returns> EventBusOptions object for the key</returns>
        public static EventBusOptions GetOptions(string key)
        {
            // Throws KeyNotFoundException for any key other than LicenseValidation.
            return Options[key];
        }

        /// <summary>
        /// Pairs the request name to its appropriate setup options 
        /// </summary>
        private static readonly Dictionary<string, EventBusOptions> Options = new()
        {
            { LicenseValidation, new EventBusOptions(queueName: "license_validation_queue", exchange: "gateway_dispatcher", exchangeType: "direct", routingKey: "license_validation") }
        };
    }
}
