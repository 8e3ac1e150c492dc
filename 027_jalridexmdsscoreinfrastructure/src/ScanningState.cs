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
}
