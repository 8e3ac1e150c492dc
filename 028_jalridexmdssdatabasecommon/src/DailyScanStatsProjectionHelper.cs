/*
 * Builds one day's scan statistics for a single scan by running three PostgreSQL aggregate queries
 * for each of 24 one-hour windows starting at minDate, then summing the hourly rows. Two queries
 * read the files table, and the third also reads scan_results. BuildProjection owns the loop and
 * one scoped FilesDbContext. Each Execute method returns one row of counters, or an all-zero
 * result when the hour has no rows, and the matching Aggregate method adds those counters into an
 * accumulator of the same nested result type. The totals are then copied into a
 * DailyScanStatsProjection together with the scan id and minDate as Unix seconds.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdss.database.common;

/// <summary>
/// The only state kept between calls is the scope factory. Each BuildProjection call creates and
/// disposes its own scope and context.
/// </summary>
public class DailyScanStatsProjectionHelper : IProjectionHelper<DailyScanStatsProjection>
{
    /// <summary>
    /// Creates a fresh DI scope per projection, so the FilesDbContext resolved from it lives for
    /// one BuildProjection call only.
    /// </summary>
    private IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Number of hourly windows. AddHours is plain arithmetic on the DateTime value, so the covered
    /// span is exactly 24 hours from minDate whatever its Kind.
    /// </summary>
    private const int HoursInDay = 24;

    public DailyScanStatsProjectionHelper(IServiceScopeFactory serviceScopeFactory, ITenantProvider tenantProvider)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    /// <summary>
    /// Covers the half-open span from minDate to minDate plus 24 hours. For a minDate at midnight,
    /// the last window is 23:00 up to the next midnight, and that next midnight itself is excluded.
    /// The token is passed to all 72 queries, and an exception from any of them ends the method
    /// with no partial projection.
    /// </summary>
    public async Task<DailyScanStatsProjection> BuildProjection(string scanId, DateTime minDate, CancellationToken cancellationToken = default)
    {
        // Disposed when the method returns, which also disposes the FilesDbContext resolved from
        // this scope.
        using var scope = _serviceScopeFactory.CreateScope();
        // One context serves all 72 queries, which is why they are awaited one after another: a
        // DbContext does not support overlapping operations.
        var objectDbContext = scope.ServiceProvider.GetRequiredService<FilesDbContext>();

        // Aggregate results from each hour
        var aggregatedFailed = new FailedFilesResult();
        // All three accumulators start with every property at zero, so a day with no matching rows
        // at all yields a projection of zeros.
        var aggregatedCompleted = new CompletedFilesResult();
        var aggregatedScanResults = new ScanResultsStatsResult();

        // Runs three queries per hour, and each hour's rows are merged before the next hour is
        // queried.
        for (int hour = 0; hour < HoursInDay; hour++)
        {
            // Each window in the queries includes its start and excludes its end, so a row stamped
            // exactly on an hour boundary falls in one window only and is counted once in the daily sum.
            // For example, a file failed at 01:00:00 matches only 01:00–02:00.
            var hourStart = minDate.AddHours(hour);
            var hourEnd = hourStart.AddHours(1);

            // The failed query selects rows by ProcessingFailedTime, while the other two select by
            // ScanCompletedTime. One file can therefore count in one hour's failed totals and a
            // different hour's completed totals, or in only one of them.
            var hourFailed = await ExecuteFailedFilesQuery(objectDbContext, scanId, hourStart, hourEnd, cancellationToken);
            // The completed and scan-results queries share the ScanCompletedTime window, so the
            // scan-results counters describe a subset of the same hour's processed files.
            var hourCompleted = await ExecuteCompletedFilesQuery(objectDbContext, scanId, hourStart, hourEnd, cancellationToken);
            var hourScanResults = await ExecuteScanResultsQuery(objectDbContext, scanId, hourStart, hourEnd, cancellationToken);

            // Merging happens in place on the accumulators, and the hourly objects are not used
            // afterwards.
            AggregateFailedFiles(aggregatedFailed, hourFailed);
            AggregateCompletedFiles(aggregatedCompleted, hourCompleted);
            AggregateScanResults(aggregatedScanResults, hourScanResults);
        }

        // new DateTimeOffset(minDate) takes its offset from minDate.Kind: a Utc value uses offset
        // zero, while a Local or Unspecified value uses the host's local offset. The same clock
        // time can therefore give different DateUnix values on hosts in different zones. Example:
        // a Utc minDate 86400 seconds past the epoch gives DateUnix 86400.
        return new DailyScanStatsProjection
        {
            ScanId = scanId,
            DateUnix = new DateTimeOffset(minDate).ToUnixTimeSeconds(),

            // Failed files
            ProcessingStateFailedCount = aggregatedFailed.ProcessingStateFailedCount,
            ProcessingStateFailedSize = aggregatedFailed.ProcessingStateFailedSize,
            ProcessingStateCanceledCountProjection = aggregatedFailed.ProcessingStateCanceledCountProjection,
            ProcessingStateCanceledSizeProjection = aggregatedFailed.ProcessingStateCanceledSizeProjection,

            // Completed files
            TotalFilesCount = aggregatedCompleted.TotalFilesCount,
            TotalFilesSize = aggregatedCompleted.TotalFilesSize,
            ProcessingStateInProgressFilesCount = aggregatedCompleted.ProcessingStateInProgressFilesCount,
            ProcessingStateInProgressFilesSize = aggregatedCompleted.ProcessingStateInProgressFilesSize,
            ScanResultProcessInfoProcessedFilesCountProjection = aggregatedCompleted.ScanResultProcessInfoProcessedFilesCountProjection,
            ScanResultProcessInfoProcessedFilesSizeProjection = aggregatedCompleted.ScanResultProcessInfoProcessedFilesSizeProjection,
            FailedRemediationFilesCount = aggregatedCompleted.FailedRemediationFilesCount,
            SkippedFilesCount = aggregatedCompleted.SkippedFilesCount,
            ScannedFilesCount = aggregatedCompleted.ScannedFilesCount,
            SanitizedFilesCount = aggregatedCompleted.SanitizedFilesCount,
            FailedSanitizedFilesCount = aggregatedCompleted.FailedSanitizedFilesCount,
            RemediatedFilesCount = aggregatedCompleted.RemediatedFilesCount,

            // File type distribution
            ScanFilesDistribution = new ScanFilesDistribution
            {
                DocumentsFilesCount = aggregatedCompleted.DocumentsFilesCount,
                DiskImageFilesCount = aggregatedCompleted.DiskImageFilesCount,
                MailFilesCount = aggregatedCompleted.MailFilesCount,
                DocumentsEncryptedFilesCount = aggregatedCompleted.DocumentsEncryptedFilesCount,
                ExecutablesFilesCount = aggregatedCompleted.ExecutablesFilesCount,
                GraphicalFilesCount = aggregatedCompleted.GraphicalFilesCount,
                ApplicationFilesCount = aggregatedCompleted.ApplicationFilesCount,
                AudioVideoFilesCount = aggregatedCompleted.AudioVideoFilesCount,
                OpenSSlEncryptedFilesCount = aggregatedCompleted.OpenSSlEncryptedFilesCount,
                ArchivesFilesCount = aggregatedCompleted.ArchivesFilesCount,
                PdfFilesCount = aggregatedCompleted.PdfFilesCount,
                OtherFilesCount = aggregatedCompleted.OtherFilesCount,
                TextFilesCount = aggregatedCompleted.TextFilesCount
            },

            // Scan results
            ScanResultProcessInfoAllowedFilesCountProjection = aggregatedScanResults.ScanResultProcessInfoAllowedFilesCountProjection,
            ScanResultProcessInfoAllowedFilesSizeProjection = aggregatedScanResults.ScanResultProcessInfoAllowedFilesSizeProjection,
            ScanResultProcessInfoBlockedFilesCountProjection = aggregatedScanResults.ScanResultProcessInfoBlockedFilesCountProjection,
            ScanResultProcessInfoBlockedFilesSizeProjection = aggregatedScanResults.ScanResultProcessInfoBlockedFilesSizeProjection,
            ScanResultProcessInfoInfectedFilesCountProjection = aggregatedScanResults.ScanResultProcessInfoInfectedFilesCountProjection,
            ScanResultProcessInfoFilesWithVulnerabilitiesCountProjection = aggregatedScanResults.ScanResultProcessInfoFilesWithVulnerabilitiesCountProjection,
            ScanResultProcessInfoFilesWithSensitiveDataCountProjection = aggregatedScanResults.ScanResultProcessInfoFilesWithSensitiveDataCountProjection,
            ScanResultFileScanInfoFilesBlockedBySandboxCountProjection = aggregatedScanResults.ScanResultFileScanInfoFilesBlockedBySandboxCountProjection
        };
    }


    /// <summary>
    /// Sums one window's failures. Rows with ProcessingState 1 feed the failed count and size, and
    /// rows with state 2 feed the canceled pair. Rows in the window with any other state are read
    /// by the CTE but counted in none of the four columns.
    /// </summary>
    private static async Task<FailedFilesResult> ExecuteFailedFilesQuery(
        FilesDbContext dbContext, 
        string scanId, 
        DateTime hourStart, 
        DateTime hourEnd, 
        CancellationToken cancellationToken)
    {
        // SqlQueryRaw fills the {0}, {1} and {2} markers as database parameters from scanId,
        // hourStart and hourEnd, not by text substitution. Column aliases equal the
        // FailedFilesResult property names, which is how each column reaches its property.
        // COALESCE turns the NULL that SUM gives when no row passes its filter into 0, so the
        // value fits a long property.
        var query = @"
WITH failed_files AS (
    SELECT
        f.""ScanId"",
        f.""Size"",
        f.""ProcessingState"",
        f.""ProcessingFailedTime""
    FROM files f
    WHERE 
        f.""ScanId"" = {0} AND 
        f.""ProcessingFailedTime"" >= {1} AND f.""ProcessingFailedTime"" < {2}
)
SELECT
    COUNT(*) FILTER (WHERE ""ProcessingState"" = 1) AS ""ProcessingStateFailedCount"",
    COALESCE(SUM(""Size"") FILTER (WHERE ""ProcessingState"" = 1), 0) AS ""ProcessingStateFailedSize"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" = 2) AS ""ProcessingStateCanceledCountProjection"",
    COALESCE(SUM(""Size"") FILTER (WHERE ""ProcessingState"" = 2), 0) AS ""ProcessingStateCanceledSizeProjection""
FROM failed_files
GROUP BY ""ScanId""
LIMIT 1";

        // Because of GROUP BY, an hour with no matching rows returns no row at all rather than a
        // row of zeros. The single ScanId filter plus LIMIT 1 keep the result to at most one row,
        // so SingleOrDefaultAsync never sees a second row.
        var result = await dbContext.Database
            .SqlQueryRaw<FailedFilesResult>(query, scanId, hourStart, hourEnd)
            .SingleOrDefaultAsync(cancellationToken);

        // A null from an empty hour becomes an all-zero result, which adds nothing when
        // aggregated.
        return result ?? new FailedFilesResult();
    }

    /// <summary>
    /// Counts files whose ScanCompletedTime falls in the window, whatever their ProcessingState.
    /// Totals include every such row. The in-progress pair uses state 0, the processed pair uses
    /// state 3, and the type distribution counts only rows whose state is not 0, by
    /// FileTypeCategory values 0 to 12. Example: two state-3 rows of category 10 plus one state-0
    /// row give TotalFilesCount 3, PdfFilesCount 2 and ProcessingStateInProgressFilesCount 1.
    /// </summary>
    private static async Task<CompletedFilesResult> ExecuteCompletedFilesQuery(
        FilesDbContext dbContext, 
        string scanId, 
        DateTime hourStart, 
        DateTime hourEnd, 
        CancellationToken cancellationToken)
    {
        // SkippedFilesCount and ScannedFilesCount split the state-3 rows on SkippedScan. A row
        // whose SkippedScan is NULL matches neither filter, so the two can add up to less than the
        // processed count. Flag filters such as HasAppliedRemediation count true values only.
        // FailedSanitizedFilesCount leaves out state-4 rows even when HasFailedSanitization is
        // true.
        var query = @"
WITH completed_files AS (
    SELECT 
        f.""ScanId"",
        f.""Size"",
        f.""ProcessingState"",
        f.""SkippedScan"",
        f.""FileTypeCategory"",
        f.""HasAppliedRemediation"",
        f.""HasAppliedSanitization"",
        f.""HasFailedSanitization""
    FROM files f
    WHERE 
        f.""ScanId"" = {0} AND 
        f.""ScanCompletedTime"" >= {1} AND f.""ScanCompletedTime"" < {2}
)
SELECT
    COUNT(*) AS ""TotalFilesCount"",
    COALESCE(SUM(""Size""), 0) AS ""TotalFilesSize"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" = 0) AS ""ProcessingStateInProgressFilesCount"",
    COALESCE(SUM(""Size"") FILTER (WHERE ""ProcessingState"" = 0), 0) AS ""ProcessingStateInProgressFilesSize"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" = 3) AS ""ScanResultProcessInfoProcessedFilesCountProjection"",
    COALESCE(SUM(""Size"") FILTER (WHERE ""ProcessingState"" = 3), 0) AS ""ScanResultProcessInfoProcessedFilesSizeProjection"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" = 4) AS ""FailedRemediationFilesCount"", -- ProcessingState.FailedRemediation
    COUNT(*) FILTER (WHERE ""ProcessingState"" = 3 AND ""SkippedScan"" = true) AS ""SkippedFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" = 3 AND ""SkippedScan"" = false) AS ""ScannedFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 0) AS ""OtherFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 1) AS ""ArchivesFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 2) AS ""ApplicationFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 3) AS ""DocumentsFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 4) AS ""DocumentsEncryptedFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 5) AS ""ExecutablesFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 6) AS ""GraphicalFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 7) AS ""DiskImageFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 8) AS ""AudioVideoFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 9) AS ""OpenSSlEncryptedFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 10) AS ""PdfFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 11) AS ""TextFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 0 AND ""FileTypeCategory"" = 12) AS ""MailFilesCount"",
    COUNT(*) FILTER (WHERE ""HasAppliedRemediation"") AS ""RemediatedFilesCount"",
    COUNT(*) FILTER (WHERE ""HasAppliedSanitization"") AS ""SanitizedFilesCount"",
    COUNT(*) FILTER (WHERE ""ProcessingState"" != 4 AND ""HasFailedSanitization"") AS ""FailedSanitizedFilesCount""
FROM completed_files
GROUP BY ""ScanId""
LIMIT 1";

        // Columns map by alias onto CompletedFilesResult, with the same one-row-or-none outcome as
        // the failed query.
        var result = await dbContext.Database
            .SqlQueryRaw<CompletedFilesResult>(query, scanId, hourStart, hourEnd)
            .SingleOrDefaultAsync(cancellationToken);

        // An hour with no completed rows yields null here and becomes all zeros.
        return result ?? new CompletedFilesResult();
    }

    /// <summary>
    /// Restricts to state-3 files completed in the window and joins each one to its scan_results
    /// row through ScanResultId, then counts verdict columns of that row. Summed sizes come from
    /// the file's Size, not from the scan result. The filters are independent, so one file can
    /// count as blocked, infected and holding sensitive data at once.
    /// </summary>
    private static async Task<ScanResultsStatsResult> ExecuteScanResultsQuery(
        FilesDbContext dbContext, 
        string scanId, 
        DateTime hourStart, 
        DateTime hourEnd, 
        CancellationToken cancellationToken)
    {
        // MATERIALIZED makes PostgreSQL compute the CTE once as its own result instead of inlining
        // it into the outer query. Under the LEFT JOIN, a file with no scan_results row keeps NULL
        // verdict columns and matches no filter. It still forms a group, so an hour holding only
        // such files returns a row of zeros rather than no row.
        var query = @"
WITH completed_files AS MATERIALIZED (
    SELECT 
        f.""Id"",
        f.""ScanId"",
        f.""Size"",
        f.""ScanResultId"",
        f.""ProcessingState""
    FROM files f
    WHERE 
        f.""ScanId"" = {0} AND 
        f.""ScanCompletedTime"" >= {1} AND f.""ScanCompletedTime"" < {2} AND
        f.""ProcessingState"" = 3
)
SELECT
    -- Processed with scan results - Allowed (ResultI = 0)
    COUNT(*) FILTER (WHERE s.""ResultI"" = 0) AS ""ScanResultProcessInfoAllowedFilesCountProjection"",
    COALESCE(SUM(f.""Size"") FILTER (WHERE s.""ResultI"" = 0), 0) AS ""ScanResultProcessInfoAllowedFilesSizeProjection"",
    -- Processed with scan results - Blocked (ResultI = 1)
    COUNT(*) FILTER (WHERE s.""ResultI"" = 1) AS ""ScanResultProcessInfoBlockedFilesCountProjection"",
    COALESCE(SUM(f.""Size"") FILTER (WHERE s.""ResultI"" = 1), 0) AS ""ScanResultProcessInfoBlockedFilesSizeProjection"",
    -- Infected files (ScanAllResultI IN (1, 2))
    COUNT(*) FILTER (WHERE s.""ScanAllResultI"" IN (1, 2)) AS ""ScanResultProcessInfoInfectedFilesCountProjection"",
    -- Files with vulnerabilities
    COUNT(*) FILTER (WHERE s.""HasVulnerability"" = true) AS ""ScanResultProcessInfoFilesWithVulnerabilitiesCountProjection"",
    -- Files with sensitive data (DlpVerdict IN (1, 2))
    COUNT(*) FILTER (WHERE s.""DlpVerdict"" IN (1, 2)) AS ""ScanResultProcessInfoFilesWithSensitiveDataCountProjection"",
    -- Files blocked by sandbox (SandboxVerdict IN (1, 2, 3))
    COUNT(*) FILTER (WHERE s.""SandboxVerdict"" IN (1, 2, 3)) AS ""ScanResultFileScanInfoFilesBlockedBySandboxCountProjection""
FROM completed_files f
LEFT JOIN scan_results s ON s.""Id"" = f.""ScanResultId""
GROUP BY ""ScanId""
LIMIT 1";

        // Columns map by alias onto ScanResultsStatsResult.
        var result = await dbContext.Database
            .SqlQueryRaw<ScanResultsStatsResult>(query, scanId, hourStart, hourEnd)
            .SingleOrDefaultAsync(cancellationToken);

        // No state-3 files completed in the hour means no row, which becomes all zeros.
        return result ?? new ScanResultsStatsResult();
    }

    /// <summary>
    /// Adds each hourly field into the accumulator in place. A property added to FailedFilesResult
    /// but not added here would stay 0 in the daily projection even though the query fills it.
    /// </summary>
    private static void AggregateFailedFiles(
        FailedFilesResult aggregated, 
        FailedFilesResult hourResult)
    {
        aggregated.ProcessingStateFailedCount += hourResult.ProcessingStateFailedCount;
        aggregated.ProcessingStateFailedSize += hourResult.ProcessingStateFailedSize;
        aggregated.ProcessingStateCanceledCountProjection += hourResult.ProcessingStateCanceledCountProjection;
        aggregated.ProcessingStateCanceledSizeProjection += hourResult.ProcessingStateCanceledSizeProjection;
    }

    /// <summary>
    /// Sums all 25 CompletedFilesResult properties the same way. The order of the additions does
    /// not matter.
    /// </summary>
    private static void AggregateCompletedFiles(
        CompletedFilesResult aggregated, 
        CompletedFilesResult hourResult)
    {
        aggregated.TotalFilesCount += hourResult.TotalFilesCount;
        aggregated.TotalFilesSize += hourResult.TotalFilesSize;
        aggregated.ProcessingStateInProgressFilesCount += hourResult.ProcessingStateInProgressFilesCount;
        aggregated.ProcessingStateInProgressFilesSize += hourResult.ProcessingStateInProgressFilesSize;
        aggregated.ScanResultProcessInfoProcessedFilesCountProjection += hourResult.ScanResultProcessInfoProcessedFilesCountProjection;
        aggregated.ScanResultProcessInfoProcessedFilesSizeProjection += hourResult.ScanResultProcessInfoProcessedFilesSizeProjection;
        aggregated.FailedRemediationFilesCount += hourResult.FailedRemediationFilesCount;
        aggregated.SkippedFilesCount += hourResult.SkippedFilesCount;
        aggregated.ScannedFilesCount += hourResult.ScannedFilesCount;
        aggregated.RemediatedFilesCount += hourResult.RemediatedFilesCount;
        aggregated.SanitizedFilesCount += hourResult.SanitizedFilesCount;
        aggregated.FailedSanitizedFilesCount += hourResult.FailedSanitizedFilesCount;
        aggregated.DocumentsFilesCount += hourResult.DocumentsFilesCount;
        aggregated.DiskImageFilesCount += hourResult.DiskImageFilesCount;
        aggregated.MailFilesCount += hourResult.MailFilesCount;
        aggregated.DocumentsEncryptedFilesCount += hourResult.DocumentsEncryptedFilesCount;
        aggregated.ExecutablesFilesCount += hourResult.ExecutablesFilesCount;
        aggregated.GraphicalFilesCount += hourResult.GraphicalFilesCount;
        aggregated.ApplicationFilesCount += hourResult.ApplicationFilesCount;
        aggregated.AudioVideoFilesCount += hourResult.AudioVideoFilesCount;
        aggregated.OpenSSlEncryptedFilesCount += hourResult.OpenSSlEncryptedFilesCount;
        aggregated.ArchivesFilesCount += hourResult.ArchivesFilesCount;
        aggregated.PdfFilesCount += hourResult.PdfFilesCount;
        aggregated.OtherFilesCount += hourResult.OtherFilesCount;
        aggregated.TextFilesCount += hourResult.TextFilesCount;
    }

    /// <summary>
    /// Sums the eight scan-result counters. Hourly file counts simply add up because each file's
    /// ScanCompletedTime lies in exactly one window.
    /// </summary>
    private static void AggregateScanResults(
        ScanResultsStatsResult aggregated, 
        ScanResultsStatsResult hourResult)
    {
        aggregated.ScanResultProcessInfoAllowedFilesCountProjection += hourResult.ScanResultProcessInfoAllowedFilesCountProjection;
        aggregated.ScanResultProcessInfoAllowedFilesSizeProjection += hourResult.ScanResultProcessInfoAllowedFilesSizeProjection;
        aggregated.ScanResultProcessInfoBlockedFilesCountProjection += hourResult.ScanResultProcessInfoBlockedFilesCountProjection;
        aggregated.ScanResultProcessInfoBlockedFilesSizeProjection += hourResult.ScanResultProcessInfoBlockedFilesSizeProjection;
        aggregated.ScanResultProcessInfoInfectedFilesCountProjection += hourResult.ScanResultProcessInfoInfectedFilesCountProjection;
        aggregated.ScanResultProcessInfoFilesWithVulnerabilitiesCountProjection += hourResult.ScanResultProcessInfoFilesWithVulnerabilitiesCountProjection;
        aggregated.ScanResultProcessInfoFilesWithSensitiveDataCountProjection += hourResult.ScanResultProcessInfoFilesWithSensitiveDataCountProjection;
        aggregated.ScanResultFileScanInfoFilesBlockedBySandboxCountProjection += hourResult.ScanResultFileScanInfoFilesBlockedBySandboxCountProjection;
    }

    #region Result Classes

    /// <summary>
    /// Receives the failed query's single row. A new instance has every property at 0, and that
    /// serves both as the empty-hour result and as the starting accumulator.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
    internal class FailedFilesResult
    {
        public long ProcessingStateFailedCount { get; set; }
        public long ProcessingStateFailedSize { get; set; }
        public long ProcessingStateCanceledCountProjection { get; set; }
        public long ProcessingStateCanceledSizeProjection { get; set; }
    }

    /// <summary>
    /// Receives the completed query's row. Each property name must match a column alias in that
    /// SQL, or the property stays 0.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
    internal class CompletedFilesResult
    {
        public long TotalFilesCount { get; set; }
        public long TotalFilesSize { get; set; }
        public long ProcessingStateInProgressFilesCount { get; set; }
        public long ProcessingStateInProgressFilesSize { get; set; }
        public long ScanResultProcessInfoProcessedFilesCountProjection { get; set; }
        public long ScanResultProcessInfoProcessedFilesSizeProjection { get; set; }
        public long FailedRemediationFilesCount { get; set; }
        public long SkippedFilesCount { get; set; }
        public long ScannedFilesCount { get; set; }
        public long SanitizedFilesCount { get; set; }
        public long FailedSanitizedFilesCount { get; set; }
        public long RemediatedFilesCount { get; set; }
        public long DocumentsFilesCount { get; set; }
        public long DiskImageFilesCount { get; set; }
        public long MailFilesCount { get; set; }
        public long DocumentsEncryptedFilesCount { get; set; }
        public long ExecutablesFilesCount { get; set; }
        public long GraphicalFilesCount { get; set; }
        public long ApplicationFilesCount { get; set; }
        public long AudioVideoFilesCount { get; set; }
        public long OpenSSlEncryptedFilesCount { get; set; }
        public long ArchivesFilesCount { get; set; }
        public long PdfFilesCount { get; set; }
        public long OtherFilesCount { get; set; }
        public long TextFilesCount { get; set; }
    }

    /// <summary>
    /// Receives the scan-results query's row, all zero when created with new.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
    internal class ScanResultsStatsResult
    {
        public long ScanResultProcessInfoAllowedFilesCountProjection { get; set; }
        public long ScanResultProcessInfoAllowedFilesSizeProjection { get; set; }
        public long ScanResultProcessInfoBlockedFilesCountProjection { get; set; }
        public long ScanResultProcessInfoBlockedFilesSizeProjection { get; set; }
        public long ScanResultProcessInfoInfectedFilesCountProjection { get; set; }
        public long ScanResultProcessInfoFilesWithVulnerabilitiesCountProjection { get; set; }
        public long ScanResultProcessInfoFilesWithSensitiveDataCountProjection { get; set; }
        public long ScanResultFileScanInfoFilesBlockedBySandboxCountProjection { get; set; }
    }

    #endregion
}
