/*
 * Discovery lifecycle states with explicit values 0 through 4.
 */
namespace jalridex.mdss.discovery;

public enum DiscoveryStateMessage
{
    NotStarted = 0,
    Running = 1,
    Cancelled = 2,
    Failed = 3,
    Completed = 4
}
