/*
 * Bus operations the load balancer needs. It both publishes and subscribes to scan-pool refresh
 * events, so a refresh published anywhere reaches every subscriber. It also listens for scan
 * instances that become unavailable.
 */
namespace jalridex.mdcs.scanning.service;

internal interface ILoadBalancerEventBusService
{
    Task SubscribeToRefreshScanPoolEvent(Func<RefreshScanPoolEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task PublishRefreshScanPoolEvent(RefreshScanPoolEvent message, CancellationToken cancellationToken = default);
    Task SubscribeToScanInstanceUnavailableEvent(Func<ScanInstanceUnavailableEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
}
