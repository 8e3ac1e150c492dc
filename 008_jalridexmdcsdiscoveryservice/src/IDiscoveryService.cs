/*
 * Exposes OnStarted, awaited with a cancellation token when the service starts.
 */
namespace jalridex.mdcs.discovery.service;

internal interface IDiscoveryService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
