/*
 * NFS discovery entry point that takes a single DiscoveryContext instead of separate messages.
 */
namespace jalridex.mdss.discovery;

public interface INfsDiscovery
{
    Task<DiscoveryRequestFinishedInformation> StartDiscovery(DiscoveryContext context, CancellationToken cancellationToken = default);
}
