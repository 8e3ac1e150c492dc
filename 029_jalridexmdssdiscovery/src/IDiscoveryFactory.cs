/*
 * Picks an IDiscovery strategy from the scan type and discovery information.
 */
using jalridex.mdcs.common;
namespace jalridex.mdss.discovery;

public interface IDiscoveryFactory
{
    IDiscovery CreateDiscoveryStrategy(ScanTypeMessage scanType, DiscoveryInformation discoveryInformation);
}
