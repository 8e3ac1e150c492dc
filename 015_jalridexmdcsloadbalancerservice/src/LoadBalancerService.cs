/*
 * Connects the bus to the per-pool balancers, and OnStarted must run once before events arrive. It
 * builds the balancers, then subscribes three handlers. An object event is routed by its
 * CorePoolId to a balancer, which returns an engine, and a ready-for-scan event naming that engine
 * is published. A core-unavailable event marks the engine and sends its object through the same
 * routing again.
 */
using Serilog;

namespace jalridex.mdcs.load.balancer.service
{
    internal interface ILoadBalancerService
    {
        Task OnStarted(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Builds a balancer per core pool at start, then routes each discovered object to the next
    /// available engine of its pool.
    /// </summary>
    internal sealed class LoadBalancerService : ILoadBalancerService
    {
        private readonly IEventBusService _eventBusService;
        private readonly ICorePoolLoadBalancerManager _loadBalancerManager;

        public LoadBalancerService(IEventBusService eventBusService, ICorePoolLoadBalancerManager loadBalancerManager)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _loadBalancerManager = loadBalancerManager ?? throw new ArgumentNullException(nameof(loadBalancerManager));
        }

        public async Task OnStarted(CancellationToken cancellationToken = default)
        {
            // Balancers are built before any subscription, so the first event delivered already
            // finds its pool.
            await _loadBalancerManager.InitializeLoadBalancers(cancellationToken).ConfigureAwait(false);

            // Pool updates are subscribed first and passed straight to the manager's method.
            await _eventBusService.SubscribeToCorePoolUpdatedEvent(_loadBalancerManager.UpdateLoadBalancers, cancellationToken).ConfigureAwait(false);
            await _eventBusService.SubscribeToMetaDefenderCoreUnavailableEvent(MetaDefenderCoreUnavailableEventHandler, cancellationToken).ConfigureAwait(false);
            // Subscribed last, after the handlers that keep the balancers current are in place.
            await _eventBusService.SubscribeToObjectDiscoveredEvent(ObjectDiscoveredEventHandler, cancellationToken).ConfigureAwait(false);
            Log.Information("Subscribed to the load balancer events");
        }

        /// <summary>
        /// Internal rather than private; it also serves as the re-routing step of the unavailable
        /// handler. An unknown pool throws LoadBalancerNotFoundException, which is not caught here
        /// and leaves the handler.
        /// </summary>
        internal async Task ObjectDiscoveredEventHandler(ObjectDiscoveredEvent message, CancellationToken cancellationToken)
        {
            var loadBalancer = _loadBalancerManager.GetLoadBalancer(message.CorePoolId);
            var mdCore = await loadBalancer.GetNextAvailableMdCore(cancellationToken).ConfigureAwait(false);

            // The original event travels inside the new one, and its priority and tenant are
            // copied onto the outer message.
            await _eventBusService.PublishObjectReadyForScanEvent(new ObjectReadyForScanEvent
            {
                MetaDefenderCoreId = mdCore.Id,
                ObjectDiscoveredEvent = message,
                MessagePriority = message.MessagePriority,
                TenantId = message.TenantId
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The core is marked unavailable before the object is routed again, so the balancer is
        /// asked for an engine only after it has been told about the failed one.
        /// </summary>
        private async Task MetaDefenderCoreUnavailableEventHandler(MetaDefenderCoreUnavailableEvent message, CancellationToken cancellationToken)
        {
            try
            {
                var loadBalancer = _loadBalancerManager.GetLoadBalancer(message.ObjectDiscoveredEvent.CorePoolId);
                await loadBalancer.MakeMetaDefenderCoreUnavailable(message.MetaDefenderCoreId, cancellationToken).ConfigureAwait(false);
            }
            catch (LoadBalancerNotFoundException e)
            {
                // For an unknown pool the error is logged and the object is dropped, not routed
                // again.
                Log.Error(e, "Failed to make MetaDefender Core {mdCoreId} unavailable", message.MetaDefenderCoreId);
                return;
            }

            // Routes the failed core's object again, reusing the same handler. Exceptions from
            // this step, including an unknown pool, are not caught.
            await ObjectDiscoveredEventHandler(message.ObjectDiscoveredEvent, cancellationToken).ConfigureAwait(false);
        }
    }
}
