using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.statistics;

public interface IStatisticsGenerator
{
    /// <summary>
    /// Returns false when another instance holds the scan's lock and also when generation throws.
    /// Errors are logged, not rethrown.
    /// </summary>
    Task<bool> GenerateStatistics(ScanDto scan, CancellationToken cancellationToken = default);

    /// <summary>
    /// On-demand statistics generation (e.g. GraphQL fallback when cache read fails).
    /// Unlike <see cref="GenerateStatistics"/>, this bypasses the short-lived
    /// "completed/in-progress" gating and forces a statistics recalculation.
    ///
    /// <paramref name="shouldRefreshDailyStats"/> is used by long scan. On-premises we use an expiring statistics generation lock.
    /// That lock must be long enough to cover the scan but can expire for very long scans.
    /// BE recalculates daily stats only while the lock is held, so when the lock expires mid-scan
    /// daily stats could be left incomplete.
    /// This flag forces a daily stats refresh for long scans when needed.
    /// </summary>
    Task GenerateStatisticsOnDemand(ScanDto scan, bool shouldRefreshDailyStats = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// The result is keyed by snapshot Id and omits any snapshot whose computation threw. No lock
    /// is taken for this call.
    /// </summary>
    Task<Dictionary<string, RemediationsStatisticsProjectionDto>> GenerateRemediationsStatisticsOnDemand(
        IEnumerable<ScanWorkflowSnapshotDto> scanWorkflowSnapshots, ScanDto scan, CancellationToken cancellationToken);
}
