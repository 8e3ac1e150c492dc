namespace jalridex.mdss.core.infrastructure;

public enum ProcessingState
{
    /// <summary>
    /// File is waiting for scan, in scan queue
    /// </summary>
    InProgress,
    Failed,
    Canceled,
    /// <summary>
    /// completed, not always successfully
    /// </summary>
    Available,
    /// <summary>
    /// Available is 3 and FailedRemediation 4; InProgress 0 is the default.
    /// </summary>
    FailedRemediation,
    Pending,
    DISCOVERED = Pending,
    Queued = InProgress,
    SCAN_COMPLETED = Available,
    FailedProcessing = Failed,
    ProcessingFailed = Failed,
    ProcessingAvailable = Available,
    ProcessingAvailableWithRemediationFailures = FailedRemediation,
    ProcessingCancelled = Canceled,
    Cancelled = Canceled,
    // Names the job dispatcher (012) uses.
    Processed = Available,
    NotStarted = InProgress,
}
