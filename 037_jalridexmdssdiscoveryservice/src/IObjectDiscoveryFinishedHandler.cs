/*
 * Handles a finished object discovery using the scan's DiscoveryData and the finish event.
 */
namespace jalridex.mdss.discovery.service;

internal interface IObjectDiscoveryFinishedHandler
{
    Task Handle(DiscoveryData discoveryData, ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent, CancellationToken cancellationToken);
}
