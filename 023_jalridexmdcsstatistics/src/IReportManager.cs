/*
 * Declares asynchronous statistics queries over a set of scan IDs: one returns per-scan results,
 * the other returns summed daily scan stats with nullable minimum and maximum dates.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdcs.statistics;

public interface IReportManager
{
    Task<IEnumerable<ScanStatisticsResult>> GetScansStatisticsResults(IEnumerable<string> scanIds, CancellationToken cancellationToken = default);

    Task<IEnumerable<SumDailyScanStatsDataProjection>> GetSumDailyScanStatsData(IEnumerable<string> scanIds, DateTime? minDate, DateTime? maxDate, CancellationToken cancellationToken = default);
}
