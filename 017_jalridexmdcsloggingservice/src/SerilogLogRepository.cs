/*
 * Reads, counts and purges SerilogLog rows in the logs table. Paged reads and counts both pass
 * through FilterAuditQuery, so a page and its total use the same conditions. Purging runs raw SQL
 * deletes in batches sized by AdaptivePageSizer and pauses whenever the sizer returns a delay.
 * When multi-tenancy is enabled, the delete is scoped to the tenant ID from tenantProvider.
 */
using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

using Serilog;
using Serilog.Events;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Represents a repository for managing log entries.
/// </summary>
internal sealed class SerilogLogRepository : ISerilogLogRepository
{
    private LoggingDbContext db;
    private ITenantProvider tenantProvider;

    /// <summary>
    /// Counting stops at this many rows, so a total of 10,001 tells the caller only that more than
    /// 10,000 rows match.
    /// </summary>
    private const int CountLimit = 10_001;

    /// <summary>
    /// Initializes a new instance of the <see cref="SerilogLogRepository"/> class.
    /// </summary>
    /// <param name="loggingDbContext">The database context used to access the underlying data store.</param>
    public SerilogLogRepository(LoggingDbContext loggingDbContext, ITenantProvider tenantProvider)
    {
        this.db = loggingDbContext;
        this.tenantProvider = tenantProvider;
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<SerilogLog>> GetAllPagedFilteredAndDescending(
        int startIndex, int count, AuditLogFilter customAuditFilters, CancellationToken cancellationToken = default)
    {
        // Sorting by Timestamp before Skip and Take starts paging at the newest entry; startIndex
        // 20 with count 10 returns the 21st to 30th newest matching logs.
        var logs = await FilterAuditQuery(db.Logs.AsNoTracking(), customAuditFilters)
            .OrderByDescending(log => log.Timestamp)
            .Skip(startIndex)
            .Take(count)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        return logs;
    }

    /// <inheritdoc/>
    public async Task<long> GetTotalCount(AuditLogFilter customAuditFilters, CancellationToken cancellationToken = default)
    {
        // The constant key produces an ordered query without sorting by a column; filters and the
        // CountLimit cap are applied before LongCountAsync.
        var orderedByLogId = db.Logs.AsNoTracking().OrderBy(log => 0);
        var filteredByLogList = FilterAuditQuery(orderedByLogId, customAuditFilters).Take(CountLimit);
        var count = await filteredByLogList.LongCountAsync(cancellationToken).ConfigureAwait(false);

        return count;
    }

    /// <inheritdoc/>
    public async Task<long> PaginatedDeleteOlderThanDate(DateTime date, CancellationToken cancellationToken = default)
    {
        long totalDeletedCount = 0;
        // The sizer supplies each batch size and, from the deleted count and elapsed milliseconds,
        // the delay to wait before the next batch.
        var sizer = new AdaptivePageSizer(500, 200, 50_000, 2_000, 5_000);

        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var currentBatchSize = sizer.CurrentPageSize;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var deletedCount = await DeleteOlderThanDate(date, currentBatchSize, cancellationToken).ConfigureAwait(false);
            sw.Stop();

            totalDeletedCount += deletedCount;

            var delay = sizer.RecordBatchResult(deletedCount, sw.ElapsedMilliseconds);

            if (deletedCount > 0)
            {
                Log.Information("Deleted {DeletedCount} logs (total: {TotalDeletedCount})", deletedCount, totalDeletedCount);
            }

            if (delay > TimeSpan.Zero)
            {
                await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
            }

            // A batch smaller than requested means fewer unlocked matching rows were left than the
            // limit, so the loop stops; a full batch runs again.
            if (deletedCount < currentBatchSize)
            {
                break;
            }
        }

        sizer.LogSummary();
        return totalDeletedCount;
    }

    private async Task<int> DeleteOlderThanDate(DateTime date, int batchSize, CancellationToken cancellationToken)
    {
        // The same flag decides whether the tenantId parameter is added, so the placeholder and
        // its value appear together or not at all.
        var multiTenantCondition = EnvironmentVariable.MultiTenantEnabled ? "\n AND \"TenantId\" = @tenantId" : string.Empty;
        // The inner select takes up to batchSize Ids older than date, in Id order, and skips rows
        // locked by other transactions instead of waiting on them.
        var sql = $@"
                DELETE FROM logs
                WHERE ""Id"" IN (
                    SELECT ""Id""
                    FROM logs
                    WHERE ""Timestamp"" < @date{multiTenantCondition}
                    ORDER BY ""Id""
                    LIMIT @batchSize
                    FOR UPDATE SKIP LOCKED
                )";

        var parameters = new List<Npgsql.NpgsqlParameter>
        {
            new("date", date),
            new("batchSize", batchSize)
        };

        if (EnvironmentVariable.MultiTenantEnabled)
        {
            parameters.Add(new("tenantId", this.tenantProvider.TenantId));
        }

        var deletedCount = await db.Database.ExecuteSqlRawAsync(sql, parameters, cancellationToken).ConfigureAwait(false);

        return deletedCount;
    }

    private static IQueryable<SerilogLog> FilterAuditQuery(IQueryable<SerilogLog> query, AuditLogFilter customAuditFilters)
    {
        if (customAuditFilters.FilterValues.Count == 0)
        {
            return query;
        }

        foreach (var (type, value) in customAuditFilters.FilterValues)
        {
            // Blank values add no condition, and each other entry adds a Where, so several filters
            // combine with AND.
            if (string.IsNullOrWhiteSpace(value))
            {
                continue;
            }

            switch (type)
            {
                case AuditLogFilter.AuditLogFilterType.LogLevelFilter:
                    // Values are parsed as invariant integers, so non-numeric text throws
                    // FormatException; the level is mapped through SerilogLogConverter and
                    // compared with the stored Level as an integer.
                    query = query.Where(log => (int)log.Level == (int)SerilogLogConverter.ConvertAuditLogLevelToLogEventLevel((AuditLogLevel)int.Parse(value, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case AuditLogFilter.AuditLogFilterType.CategoryTypeFilter:
                    query = query.Where(log => (int?)log.Category == (int?)(CategoryType)int.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case AuditLogFilter.AuditLogFilterType.LogTypeFilter:
                    query = query.Where(log => (int?)log.LogType == (int?)(LogType)int.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case AuditLogFilter.AuditLogFilterType.SearchTextFilter:
                    // Wrapping the text in % makes ILike a case-insensitive substring match, so
                    // "error" matches "Disk Error found".
                    query = query.Where(log => EF.Functions.ILike(log.RenderedMessage, string.Format("%{0}%", value)));
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unexpected filter type: {type}");
            }
        }

        return query;
    }

    /// <inheritdoc />
    public async Task<int> DropEmptyOldPartitions(DateTime olderThanDate, CancellationToken cancellationToken = default)
    {
        // LogsDropPartitionTransaction targets partitions named logs_ followed by four and two
        // digits and leaves logs_0001_01 in place.
        return await new LogsDropPartitionTransaction().DropPartition(db, olderThanDate, cancellationToken)
            .ConfigureAwait(false);
    }
}
