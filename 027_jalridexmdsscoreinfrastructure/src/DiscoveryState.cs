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
    Stopped = 5
}
