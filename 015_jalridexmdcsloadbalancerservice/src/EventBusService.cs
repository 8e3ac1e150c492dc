/*
 * Wraps the event bus for the load balancer. Object-discovered, core-unavailable and
 * core-pool-updated events come in, and objects ready for scanning go out. Every method first gets
 * the bus from IEventBusFactory, then subscribes or publishes with options built from the event
 * group the message belongs to.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.load.balancer.service
{
    internal interface IEventBusService
    {
        Task SubscribeToObjectDiscoveredEvent(Func<ObjectDiscoveredEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
        Task SubscribeToMetaDefenderCoreUnavailableEvent(Func<MetaDefenderCoreUnavailableEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
        Task SubscribeToCorePoolUpdatedEvent(Func<CorePoolUpdatedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
        Task PublishObjectReadyForScanEvent(ObjectReadyForScanEvent message, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Opens the shared bus on first use (the factory gives every caller the same one).
    /// </summary>
    internal sealed class EventBusService : IEventBusService
    {
        /// <summary>
        /// This is the name of an environment variable, not a count; EventBusConfig receives the
        /// name.
        /// </summary>
        private const string RabbitLoadBalancerPrefetchCount = "RABBITMQ_LOADBALANCER_PREFETCH_COUNT";
        private readonly IEventBusFactory _eventBusFactory;

        public EventBusService(IEventBusFactory eventBusFactory) =>
            _eventBusFactory = eventBusFactory ?? throw new ArgumentNullException(nameof(eventBusFactory));

        /// <summary>
        /// Called from every method with a new EventBusConfig, so each subscribe or publish asks
        /// the factory again.
        /// </summary>
        private async Task<IEventBus> Bus(CancellationToken cancellationToken) =>
            await _eventBusFactory.CreateEventBus(new EventBusConfig(RabbitLoadBalancerPrefetchCount), cancellationToken).ConfigureAwait(false);

        /// <summary>
        /// The options come from the discovery-to-load-balancer group; the callback runs for each
        /// ObjectDiscoveredEvent delivered.
        /// </summary>
        public async Task SubscribeToObjectDiscoveredEvent(Func<ObjectDiscoveredEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) =>
            await (await Bus(cancellationToken)).Subscribe(DiscoveryToLoadBalancerEvents.GetOptions(DiscoveryToLoadBalancerEvents.ObjectDiscovered), callbackFunction, cancellationToken).ConfigureAwait(false);

        /// <summary>
        /// The options come from the scanning-to-load-balancer group.
        /// </summary>
        public async Task SubscribeToMetaDefenderCoreUnavailableEvent(Func<MetaDefenderCoreUnavailableEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) =>
            await (await Bus(cancellationToken)).Subscribe(ScanningToLoadBalancerEvents.GetOptions(ScanningToLoadBalancerEvents.MetaDefenderCoreUnavailable), callbackFunction, cancellationToken).ConfigureAwait(false);

        /// <summary>
        /// The options come from the gateway-to-load-balancer group.
        /// </summary>
        public async Task SubscribeToCorePoolUpdatedEvent(Func<CorePoolUpdatedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) =>
            await (await Bus(cancellationToken)).Subscribe(GatewayToLoadBalancerEvents.GetOptions(GatewayToLoadBalancerEvents.CorePoolUpdated), callbackFunction, cancellationToken).ConfigureAwait(false);

        /// <summary>
        /// Published with options from the scanning-to-load-balancer group, the same group whose
        /// core-unavailable events this class subscribes to.
        /// </summary>
        public async Task PublishObjectReadyForScanEvent(ObjectReadyForScanEvent message, CancellationToken cancellationToken = default) =>
            await (await Bus(cancellationToken)).Publish(message, ScanningToLoadBalancerEvents.GetOptions(ScanningToLoadBalancerEvents.ObjectReadyForScan), cancellationToken).ConfigureAwait(false);
    }
}
