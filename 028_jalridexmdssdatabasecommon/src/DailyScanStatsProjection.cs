/*
 * Holds one scan's statistics for one day as a flat record of 64-bit counters and sizes, with a
 * nested per-category file distribution. The day arrives as Unix seconds through DateUnix. Its
 * init accessor stores the raw value and also derives Date, so the two agree and Date cannot be
 * set from outside. The counters before ScanFilesDistribution are init-only, while the later ones
 * have setters and can still be changed after the object is built.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class DailyScanStatsProjection
{
    /// <summary>
    /// Backing store for DateUnix, kept raw so the getter returns exactly the seconds that were
    /// given.
    /// </summary>
    private readonly long _date;

    public long DateUnix
    {
        get => _date;
        init
        {
            _date = value;
            // Truncates to the UTC calendar day: 90000 seconds, one day and one hour after the
            // epoch, becomes midnight of the following day. Values outside the range
            // DateTimeOffset supports throw here.
            var dateTime = DateTimeOffset.FromUnixTimeSeconds(value).Date;
            // DateTimeOffset.Date yields an unspecified-kind value, so it is rebuilt here with
            // DateTimeKind.Utc.
            Date = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, DateTimeKind.Utc);
        }
    }

    required public string ScanId { get; init; }

    /// <summary>
    /// DateUnix is not required, so if it is never set this stays default(DateTime).
    /// </summary>
    public DateTime Date { get; private init; }

    required public Int64 ScanResultProcessInfoProcessedFilesCountProjection { get; init; }

    required public Int64 ScanResultProcessInfoProcessedFilesSizeProjection { get; init; }

    required public Int64 ScanResultProcessInfoAllowedFilesCountProjection { get; init; }

    required public Int64 ScanResultProcessInfoAllowedFilesSizeProjection { get; init; }

    required public Int64 ScanResultProcessInfoBlockedFilesCountProjection { get; init; }

    required public Int64 ScanResultProcessInfoBlockedFilesSizeProjection { get; init; }

    required public Int64 ScanResultProcessInfoInfectedFilesCountProjection { get; init; }

    required public Int64 ScanResultProcessInfoFilesWithVulnerabilitiesCountProjection { get; init; }

    required public Int64 ScanResultProcessInfoFilesWithSensitiveDataCountProjection { get; init; }

    required public Int64 ScanResultFileScanInfoFilesBlockedBySandboxCountProjection { get; init; }

    required public Int64 ProcessingStateCanceledCountProjection { get; init; }

    required public Int64 ProcessingStateCanceledSizeProjection { get; init; }

    required public ScanFilesDistribution ScanFilesDistribution { get; init; }

    required public Int64 SkippedFilesCount { get; set; }

    required public Int64 ScannedFilesCount { get; set; }

    required public Int64 TotalFilesCount { get; set; }

    required public Int64 TotalFilesSize { get; set; }

    required public Int64 ProcessingStateInProgressFilesCount { get; set; }

    required public Int64 ProcessingStateInProgressFilesSize { get; set; }

    required public Int64 ProcessingStateFailedCount { get; set; }

    required public Int64 ProcessingStateFailedSize { get; set; }

    required public Int64 FailedRemediationFilesCount { get; set; }

    required public Int64 SanitizedFilesCount { get; set; }

    required public Int64 FailedSanitizedFilesCount { get; set; }

    required public Int64 RemediatedFilesCount { get; set; }
}
