/*
 * Runs the discovery service's startup work; cancellation is optional.
 */
namespace jalridex.mdss.discovery.service;

internal interface IDiscoveryService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
