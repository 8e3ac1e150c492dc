/*
 * Base for services that own an event bus. The constructor reads the RabbitMQ host, the port and a
 * per-service prefetch count from environment variables, then asks the factory for a bus, which
 * Dispose later releases. Each subclass passes the name of its own prefetch variable, one of the
 * protected constants.
 */
using System;

namespace jalridex.mdcs.eventbus
{
    public abstract class EventBusServiceBase : IDisposable
    {
        /// <summary>
        /// Used when the prefetch variable is unset, empty or not a valid ushort; parsed values
        /// above 200 are cut down to 200.
        /// </summary>
        private const ushort DefaultPrefetchCount = 10;
        private const ushort MaxPrefetchCount = 200;
        
        protected readonly IEventBus EventBus;

        protected const string RabbitScanningPrefetchCount = "RABBITMQ_SCANNING_PREFETCH_COUNT";
        protected const string RabbitDiscoveryPrefetchCount = "RABBITMQ_DISCOVERY_PREFETCH_COUNT";
        protected const string RabbitNotificationPrefetchCount = "RABBITMQ_NOTIFICATION_PREFETCH_COUNT";
        protected const string RabbitPostActionsPrefetchCount = "RABBITMQ_POSTACTIONS_PREFETCH_COUNT";
        protected const string RabbitDispatcherPrefetchCount = "RABBITMQ_DISPATCHER_PREFETCH_COUNT";
        protected const string RabbitGatewayPrefetchCount = "RABBITMQ_GATEWAY_PREFETCH_COUNT";
        protected const string RabbitSecurityChecklistPrefetchCount = "RABBITMQ_SECURITYCHECKLIST_PREFETCH_COUNT";
        protected const string RabbitLoadBalancerPrefetchCount = "RABBITMQ_LOAD_BALANCER_PREFETCH_COUNT";
        protected const string RabbitLoggingPrefetchCount = "RABBITMQ_LOGGING_PREFETCH_COUNT";
        protected const string RabbitTerraformPrefetchCount = "RABBITMQ_TERRAFORM_PREFETCH_COUNT";
        private const string RabbitMqHost = "RABBITMQ_HOST";
        private const string RabbitMqPort = "RABBITMQ_PORT";

        protected EventBusServiceBase(IEventBusFactory eventBusFactory, string prefetchServiceCount)
        {
            var prefetch = GetPrefetchCount(prefetchServiceCount);
            var hostName = Environment.GetEnvironmentVariable(RabbitMqHost);
            // An unset or empty RABBITMQ_HOST falls back to localhost, and a missing or
            // non-numeric RABBITMQ_PORT falls back to 5672, so the factory always receives a
            // concrete host and port.
            if (string.IsNullOrEmpty(hostName)) hostName = "localhost";

            if (!int.TryParse(Environment.GetEnvironmentVariable(RabbitMqPort), out var port))
                port = 5672;

            EventBus = eventBusFactory.CreateEventBus(prefetch, hostName, port);
        }

        private static ushort GetPrefetchCount(string envPrefetchCount)
        {
            var prefetchCountEnv = Environment.GetEnvironmentVariable(envPrefetchCount);
            if (!string.IsNullOrEmpty(prefetchCountEnv))
                return ParsePrefetchServiceCount(prefetchCountEnv);

            return DefaultPrefetchCount;
        }

        /// <summary>
        /// For example, "50" gives 50 and "500" is capped to 200. "70000" and "abc" fail ushort
        /// parsing and give 10, while "0" passes through unchanged.
        /// </summary>
        private static ushort ParsePrefetchServiceCount(string prefetchServiceCount)
        {
            if (ushort.TryParse(prefetchServiceCount, out var prefetchResult))
                return IsPrefetchGreaterThanMaxPrefetchCount(prefetchResult);

            return DefaultPrefetchCount;
        }

        private static ushort IsPrefetchGreaterThanMaxPrefetchCount(ushort prefetchResult)
        {
            return prefetchResult <= MaxPrefetchCount ? prefetchResult : MaxPrefetchCount;
        }

        public void Dispose()
        {
            EventBus?.Dispose();
        }
    }
}
