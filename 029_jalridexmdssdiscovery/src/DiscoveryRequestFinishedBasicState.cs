/*
 * Two-value outcome of a finished discovery request: completed or failed.
 */
namespace jalridex.mdss.discovery;

public enum DiscoveryRequestFinishedBasicState
{
    Completed = 0,
    Failed = 1
}
