using System.Threading;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Per-scan counters of work that could not be persisted. Surfaces silently swallowed
/// failures inside the apply-thread so a scan is never recorded as a clean success when
/// part of its evidence chain was lost (metadata nodes or data blobs).
///
/// Every swallowed exception either counts here or rethrows. A scan that finishes with
/// any non-zero count signals the orchestrator to not move the source to its next
/// position — the next tick re-runs the same scan and picks up the lost work.
/// </summary>
internal sealed class WalkOutcome
{
    /// <summary>
    /// Written from more than one thread, so it is only touched through Interlocked and read
    /// through Volatile; a plain ++ could lose a failure and let a lossy scan pass as clean.
    /// </summary>
    private int _failedFetchCount;
    private int _failedPersistCount;

    /// <summary>
    /// Records a walk-thread fetch failure short-circuited out of the channel before its
    /// subtree could be walked. The thrown exception itself disposed any partially-open
    /// HTTP streams; this counter forces the scan to surface the loss.
    /// </summary>
    public void RecordFetchFailure()
    {
        // No upper bound is enforced; past int.MaxValue the count wraps negative and HasFailures
        // would miss fetch failures.
        Interlocked.Increment(ref _failedFetchCount);
    }

    /// <summary>
    /// Records a per-item persist or data-blob failure on the apply thread. The item is
    /// skipped and the scan continues; this counter forces the scan to surface the loss
    /// so the next tick re-runs cleanly instead of advancing past the lost data.
    /// </summary>
    public void RecordPersistFailure()
    {
        // Same overflow rule as fetch failures: HasFailures only checks for a count above zero.
        Interlocked.Increment(ref _failedPersistCount);
    }

    /// <summary>Total fetch failures recorded across the scan.</summary>
    public int FailedFetchCount => Volatile.Read(in _failedFetchCount);

    /// <summary>Total persist failures recorded across the scan.</summary>
    public int FailedPersistCount => Volatile.Read(in _failedPersistCount);

    /// <summary>True when at least one fetch or persist failure was recorded.</summary>
    public bool HasFailures => FailedFetchCount > 0 || FailedPersistCount > 0;
}
