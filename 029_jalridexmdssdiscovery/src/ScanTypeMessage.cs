/*
 * Scan kinds, instant, scheduled or real-time, as taken by IDiscoveryFactory.
 */
namespace jalridex.mdss.discovery;

public enum ScanTypeMessage
{
    Instant = 0,
    Scheduled = 1,
    RealTime = 2
}
