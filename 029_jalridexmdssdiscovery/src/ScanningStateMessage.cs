/*
 * Scanning lifecycle states, numbered 0 to 4 like DiscoveryStateMessage.
 */
namespace jalridex.mdss.discovery;

public enum ScanningStateMessage
{
    NotStarted = 0,
    Running = 1,
    Cancelled = 2,
    Failed = 3,
    Completed = 4
}
