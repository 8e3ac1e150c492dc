using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.statistics;

public interface IScanStatsManager
{
    /// <summary>
    /// If the stats are already present in the db, we skip the stats generation
    /// unless the workflow resolution of any workflow snapshot is out of sync
    /// Because this would mean that the preconditions have changed
    /// e.g. the scan has been resolved in TM, so we need to recalculate the stats
    /// </summary>
    /// <param name="shouldRefreshDailyStats">
    /// On-premises: because of the long scans we let statistics generation lock to be expire
    /// in order to avoid to prevent repeatable generation for the long scans.
    /// Because of this, it might happen that daily stats are not refreshed for the long scans
    /// but here to calculate remediations stats we rely on de daily stats
    /// To workaround the caching problem we have this flag to always refresh the daily stats for the long scans
    /// </param>
    Task CreateScanStats(ScanDto scan, bool shouldRefreshDailyStats = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// StatisticsGenerator calls this once per workflow snapshot and keys the results by snapshot
    /// Id. A throw here drops only that snapshot from its result.
    /// </summary>
    Task<RemediationsStatisticsProjectionDto> ComputeScanWorkflowSnapshotStats(ScanDto scan, ScanWorkflowSnapshotDto workflowSnapshotDto, CancellationToken cancellationToken = default);
}
