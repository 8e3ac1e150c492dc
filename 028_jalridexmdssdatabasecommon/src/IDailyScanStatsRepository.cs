/*
 * Contract for DailyScanStats rows of scans: read for one or many scan ids, bulk insert, update
 * one row, delete by predicate, and a summed projection across a set of scans.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.database.common;

public interface IDailyScanStatsRepository
{
    Task<IEnumerable<DailyScanStats>> GetAllByScanId(string scanId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Overload taking many scan ids, so several scans are read in one call.
    /// </summary>
    Task<IEnumerable<DailyScanStats>> GetAllByScanId(IEnumerable<string> scanIds, CancellationToken cancellationToken = default);
    Task<bool> Add(IEnumerable<DailyScanStats> dailyScanCaches, CancellationToken cancellationToken = default);
    Task<bool> Update(string dailyScanCacheId, Expression<Func<SetPropertyCalls<DailyScanStats>, SetPropertyCalls<DailyScanStats>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> Delete(Expression<Func<DailyScanStats, bool>> filterDefinition, CancellationToken cancellationToken = default);
    /// <summary>
    /// minDate and maxDate are nullable, so either bound of the date range may be passed as null.
    /// </summary>
    Task<IEnumerable<SumDailyScanStatsDataProjection>> GetSumDailyScanStatsDataProjection(IEnumerable<string> scanIds, DateTime? minDate, DateTime? maxDate, CancellationToken cancellationToken = default);
}
