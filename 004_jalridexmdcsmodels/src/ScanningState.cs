namespace jalridex.mdcs.models;

/// <summary>
/// Lifecycle states of a scan run, from not started to one of three final states.
/// </summary>
public enum ScanningState
{
    NotStarted,
    Running,
    Cancelled,
    Failed,
    Completed
}
