/*
 * Startup hook for the discovery service, run with an optional cancellation token.
 */
namespace jalridex.mdss.discovery;

public interface IDiscoveryService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
