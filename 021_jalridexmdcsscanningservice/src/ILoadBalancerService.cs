/*
 * Startup hook that the load balancer component runs when the service starts.
 */
namespace jalridex.mdcs.scanning.service;

internal interface ILoadBalancerService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
