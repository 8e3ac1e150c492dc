/*
 * Real-time handling modes, polling or event-based, taken by IRtpDiscoveryFactory.
 */
namespace jalridex.mdss.discovery;

public enum RealTimeHandlingTypeMessage
{
    Polling = 0,
    EventBased = 1,
}
