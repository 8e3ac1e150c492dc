/*
 * Handles a failed object discovery using the scan's DiscoveryData and the failure event.
 */
namespace jalridex.mdss.discovery.service;

internal interface IObjectDiscoveryFailedHandler
{
    Task Handle(DiscoveryData discoveryData, ObjectDiscoveryFailedEvent objectDiscoveryFailedEvent, CancellationToken cancellationToken);
}
