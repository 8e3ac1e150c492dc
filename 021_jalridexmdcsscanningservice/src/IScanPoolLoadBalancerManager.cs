/*
 * Builds load balancers for a tenant's scan pools, returns the balancer for a pool ID (possibly
 * null), and updates the balancers from refresh events.
 */
namespace jalridex.mdcs.scanning.service;

internal interface IScanPoolLoadBalancerManager
{
    Task InitializeLoadBalancers(string tenantId, CancellationToken cancellationToken = default);
    Task<IScanPoolLoadBalancer?> GetLoadBalancer(string scanPoolId, CancellationToken cancellationToken = default);
    Task UpdateLoadBalancers(RefreshScanPoolEvent refreshScanPoolEvent, CancellationToken cancellationToken = default);
}
