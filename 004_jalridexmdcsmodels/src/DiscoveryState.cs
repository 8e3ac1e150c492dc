namespace jalridex.mdcs.models;

/// <summary>
/// Lifecycle states of a file discovery run, from not started to one of three final states.
/// </summary>
public enum DiscoveryState
{
    NotStarted,
    Running,
    Cancelled,
    Failed,
    Completed
}
