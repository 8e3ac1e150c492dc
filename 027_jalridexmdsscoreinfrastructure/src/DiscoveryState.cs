namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Same members and order as ScanningState and ScanStateFilter, so values convert by cast.
/// </summary>
public enum DiscoveryState
{
    NotStarted,
    Running,
    Cancelled,
    Failed,
    Completed,
    InProgress = Running,
    Canceled = Cancelled,
    Stopped = 5,
    // Names the workflow manager (061) uses.
    QUEUED = NotStarted, New = NotStarted, Discovering = Running, Discovered = Completed, FinishedScanning = Completed,
    // Names the job dispatcher (012) uses.
    None = NotStarted,
    Started = Running,
    Done = Completed,
}
