/*
 * Real-time NFS discovery entry point, also driven by a single DiscoveryContext.
 */
namespace jalridex.mdss.discovery;

public interface INfsRtpDiscovery
{
    Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(DiscoveryContext context, CancellationToken cancellationToken = default);
}
