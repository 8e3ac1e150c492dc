namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// NotStarted is 0; Completed is 4, as in DiscoveryState.
/// </summary>
public enum ScanningState
{
    NotStarted,
    Running,
    Cancelled,
    Failed,
    Completed,
    InProgress = Running,
    Canceled = Cancelled,
    StopRequested = 10,
    Cancelling = StopRequested,
    // Names the workflow manager (061) uses.
    QUEUED = NotStarted, New = NotStarted, IN_PROGRESS = Running, FileScanned = Running, Stopped = Cancelled, Finished = Completed,
    // Names the job dispatcher (012) uses.
    Scanning = Running,
    Started = Running,
    Done = Completed,
}
