/*
 * Computes remediation action counts for one scan by paging through remediation actions joined to
 * their files in raw SQL. Each page comes back as one aggregate row of per-action-type counts plus
 * the largest action Id seen, and that Id becomes the keyset cursor for the next page. The loop
 * stops when a page returns no Id. The page counts are added into one
 * RemediationsStatisticsProjection through the AggregateStatisticsPage extension. Files qualify by
 * scan Id and by either the workflow snapshot Id or a DiscoveryStarted time in the half-open range
 * from minDate to maxDate.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

public class RemediationStatsProjectionHelper : IDateRangeProjectionHelper<RemediationsStatisticsProjection>
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Rows per page: each page takes up to this many matching actions before aggregating them into
    /// one row.
    /// </summary>
    private const int DefaultPageSize = 500000;

    /// <summary>
    /// Represents a single page's worth of remediation counts, along with a cursor for pagination.
    /// These counts are for all the unique actions taken on a file in the context of remediation
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
    internal sealed class RemediationsStatisticsResult
    {
        /// <summary>
        /// SqlQueryRaw maps the SQL column aliases to these property names. Action types 16 and 20
        /// both feed KeepSanitizedCount, and 8 and 18 both feed MoveSanitizedCount.
        /// </summary>
        public required long TaggingCount { get; init; }
        public required long KeepSanitizedCount { get; init; }
        public required long KeepAllowedCount { get; init; }
        public required long KeepBlockedCount { get; init; }

        public required long MoveAllowedCount { get; init; }
        public required long MoveSanitizedCount { get; init; }
        public required long MoveBlockedCount { get; init; }

        public required long CopyAllowedCount { get; init; }
        public required long CopyBlockedCount { get; init; }

        public required long DeleteBlockedCount { get; init; }
        public required long DeleteAllowedCount { get; init; }

        /// <summary>
        /// Null when the page had no rows, since max over an empty set is NULL. A null here ends
        /// the loop.
        /// </summary>
        public string? LastActionId { get; init; }

        /// <summary>
        /// All zeros and no cursor, so using it as a page adds nothing and stops the paging.
        /// </summary>
        public static RemediationsStatisticsResult Empty => new()
        {
            TaggingCount = 0,
            KeepSanitizedCount = 0,
            KeepAllowedCount = 0,
            DeleteAllowedCount = 0,
            MoveAllowedCount = 0,
            CopyAllowedCount = 0,
            MoveBlockedCount = 0,
            CopyBlockedCount = 0,
            DeleteBlockedCount = 0,
            MoveSanitizedCount = 0,
            KeepBlockedCount = 0,
            LastActionId = null
        };
    }

    public RemediationStatsProjectionHelper(
        IServiceScopeFactory serviceScopeFactory,
        ITenantProvider tenantProvider)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    public async Task<RemediationsStatisticsProjection> BuildProjection(
        string scanId,
        DateTime minDate,
        CancellationToken cancellationToken = default)
    {
        // Uses the current UTC time as the upper bound and passes no snapshot Id, so only the
        // DiscoveryStarted range selects files.
        return await BuildProjection(scanId, minDate, DateTime.UtcNow, null, cancellationToken);
    }

    public async Task<RemediationsStatisticsProjection> BuildProjection(
        string scanId,
        DateTime minDate,
        DateTime maxDate,
        string? snapshotId,
        CancellationToken cancellationToken = default)
    {
        // An empty cursor selects the first-page query, which has no lower bound on Id.
        var cursor = string.Empty;
        var hasMorePages = true;
        var aggregatedStatistics = RemediationsStatisticsProjection.Empty;

        using var scope = _serviceScopeFactory.CreateScope();
        var objectDbContext = scope.ServiceProvider.GetRequiredService<FilesDbContext>();

        // On cancellation the loop stops between pages and returns the totals gathered so far
        // without throwing. SingleOrDefaultAsync can still throw in the middle of a page.
        while (hasMorePages && !cancellationToken.IsCancellationRequested)
        {
            /*
             * FILTER
             * FILTER goes through the aggregation result, so it filters the rows that the GROUP BY has produced,
             * so even if the dataset is pre-filtered initially, we need FILTER to filter it again
             *
             * add protection for null cursor
             * pass null check to avoid comparison when cursor is null, and we get the first items in the list
             */
            var sql = @"
SELECT
    count(*) FILTER (WHERE s.""ObjectActionType"" = 0) AS ""TaggingCount"",
    count(*) FILTER (WHERE s.""ObjectActionType"" IN (16,20)) AS ""KeepSanitizedCount"",
    count(*) FILTER (WHERE s.""ObjectActionType"" = 14) AS ""KeepAllowedCount"",
    count(*) FILTER (WHERE s.""ObjectActionType"" = 13) AS ""DeleteAllowedCount"",
    count(*) FILTER (WHERE s.""ObjectActionType"" = 5) AS ""MoveAllowedCount"",
    count(*) FILTER (WHERE s.""ObjectActionType"" = 9) AS ""CopyAllowedCount"",
    count(*) FILTER (WHERE s.""ObjectActionType"" = 6) AS ""MoveBlockedCount"",
    count(*) FILTER (WHERE s.""ObjectActionType"" = 10) AS ""CopyBlockedCount"",
    count(*) FILTER (WHERE s.""ObjectActionType"" = 7) AS ""DeleteBlockedCount"",
    count(*) FILTER (WHERE s.""ObjectActionType"" IN (8, 18)) AS ""MoveSanitizedCount"",
    count(*) FILTER (WHERE s.""ObjectActionType"" = 15) AS ""KeepBlockedCount"",
    max(s.""Id"") AS ""LastActionId""
FROM (
    SELECT o.""ObjectActionType"",
        o.""FileId"",
        o.""Id""
    FROM object_remediation_actions AS o
    INNER JOIN files AS f ON o.""FileId"" = f.""Id""
        AND o.""FileScanCompletedTime"" = f.""ScanCompletedTime""
        AND o.""ObjectActionType"" IN (0,5,6,7,8,9,10,13,14,15,16,18,20)
        AND o.""ObjectActionState"" = 1
        AND f.""ScanId"" = {0}
        AND
        (
            f.""ScanWorkflowSnapshotId"" = {1}
            OR
            (f.""DiscoveryStarted"" >= {2} AND f.""DiscoveryStarted"" < {3})
        )";

            // Placeholders {0} to {5} are bound by position from this list, so the list's order
            // must match the SQL text.
            var parameters = new List<object>();
            // Example: page one returns 500000 actions whose largest Id is X, so the next page
            // asks for Ids above X. If only 120000 remain, the page after that is empty, its
            // LastActionId is null and the loop ends.
            if (!string.IsNullOrWhiteSpace(cursor))
            {
                sql +=
                    @"
        AND o.""Id"" > {4}
    ORDER BY o.""Id""
    LIMIT {5}
) AS s";
                // A null snapshotId is sent as DBNull. An equality test with NULL is never true in
                // SQL, so the date range alone decides which files qualify.
                parameters.AddRange
                (
                [
                    scanId,
                    snapshotId ?? (object)DBNull.Value,
                    minDate,
                    maxDate,
                    cursor,
                    DefaultPageSize
                ]
                );
            }
            else
            {
                sql +=
                    @"
    ORDER BY o.""Id""
    LIMIT {4}
) AS s";
                parameters.AddRange
                (
                [
                    scanId,
                    snapshotId ?? (object)DBNull.Value,
                    minDate,
                    maxDate,
                    DefaultPageSize
                ]
                );
            }

            // An aggregate without GROUP BY returns exactly one row even for an empty page, so the
            // Empty fallback applies only if no row comes back.
            var pageResult = await objectDbContext.Database
                .SqlQueryRaw<RemediationsStatisticsResult>(sql, parameters.ToArray())
                .SingleOrDefaultAsync(cancellationToken) ?? RemediationsStatisticsResult.Empty;


            hasMorePages = pageResult.LastActionId != null;
            cursor = pageResult.LastActionId ?? string.Empty;

            // Aggregate results from the page. Sum the counts for each action type,
            // reducing necessity to compute statistics post-transmission to server
            aggregatedStatistics.AggregateStatisticsPage(pageResult);
        }

        return aggregatedStatistics;
    }
}

internal static class RemediationsStatisticsProjectionExtensions
{
    /// <summary>
    /// Adds each of a page's eleven counters into the running totals in place. LastActionId is not
    /// carried over, because the caller keeps the cursor.
    /// </summary>
    internal static void AggregateStatisticsPage(this RemediationsStatisticsProjection aggregated,
        RemediationStatsProjectionHelper.RemediationsStatisticsResult pageResult)
    {
        aggregated.TaggingCount += pageResult.TaggingCount;
        aggregated.KeepSanitizedCount += pageResult.KeepSanitizedCount;
        aggregated.KeepAllowedCount += pageResult.KeepAllowedCount;
        aggregated.DeleteAllowedCount += pageResult.DeleteAllowedCount;
        aggregated.MoveAllowedCount += pageResult.MoveAllowedCount;
        aggregated.CopyAllowedCount += pageResult.CopyAllowedCount;
        aggregated.MoveBlockedCount += pageResult.MoveBlockedCount;
        aggregated.CopyBlockedCount += pageResult.CopyBlockedCount;
        aggregated.DeleteBlockedCount += pageResult.DeleteBlockedCount;
        aggregated.MoveSanitizedCount += pageResult.MoveSanitizedCount;
        aggregated.KeepBlockedCount += pageResult.KeepBlockedCount;
    }
}
