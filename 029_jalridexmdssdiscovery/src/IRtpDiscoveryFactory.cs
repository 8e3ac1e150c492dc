/*
 * Chooses a real-time discovery implementation from the polling or event-based handling type.
 */
namespace jalridex.mdss.discovery;

public interface IRtpDiscoveryFactory
{
    IRtpDiscovery CreateRtpDiscovery(RealTimeHandlingTypeMessage handlingType);
}
