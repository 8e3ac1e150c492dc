/*
 * Internal contract for reading filtered audit rows of the logs table one page at a time and for
 * date-based retention cleanup.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Queries and deletes rows of the logs table.
/// </summary>
internal interface ISerilogLogRepository
{
    /// <summary>
    /// startIndex and count pick one page, newest first, and GetTotalCount with the same filter
    /// gives the total needed to page through it.
    /// </summary>
    Task<IEnumerable<SerilogLog>> GetAllPagedFilteredAndDescending(int startIndex, int count, AuditLogFilter customAuditFilters, CancellationToken cancellationToken = default);

    Task<long> GetTotalCount(AuditLogFilter customAuditFilters, CancellationToken cancellationToken = default);

    Task<long> PaginatedDeleteOlderThanDate(DateTime date, CancellationToken cancellationToken = default);

    Task<int> DropEmptyOldPartitions(DateTime olderThanDate, CancellationToken cancellationToken = default);
}
