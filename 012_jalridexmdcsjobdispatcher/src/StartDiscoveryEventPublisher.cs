/*
 * Publishes a start-discovery request for a scan over the event bus. The StartDiscoveryEvent
 * carries the scan id, discovery details and priority, and is stamped with the tenant id read from
 * the tenant provider at publish time.
 */
using jalridex.mdcs.common;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;

namespace  jalridex.mdcs.job.dispatcher;

internal sealed class StartDiscoveryEventPublisher : IStartDiscoveryEventPublisher
{
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    private readonly IEventBusService _eventBusService;

    public StartDiscoveryEventPublisher(IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
    {
        _eventBusTenantProvider = eventBusTenantProvider;
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task PublishStartDiscoveryEvent(string scanId, DiscoveryInformation discoveryInformation, MessagePriority priority, CancellationToken cancellationToken = default)
    {
        // A cancelled call throws OperationCanceledException before any event is built, so nothing
        // reaches the bus.
        cancellationToken.ThrowIfCancellationRequested();
        await _eventBusService.PublishStartDiscoveryEvent(new StartDiscoveryEvent
        {
            ScanId = scanId,
            DiscoveryInformation = discoveryInformation,
            MessagePriority = priority,
            TenantId = _eventBusTenantProvider.TenantId,
        }, cancellationToken);
    }
}
