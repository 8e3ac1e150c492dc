/*
 * Holds the summed statistics for one scan, with ScanId required and every total defaulting to
 * zero instead of null, so an initializer that omits a total still reads as 0. The per-category
 * totals nest in a ScanFilesDistributionSum. Only the two remediation totals at the end have
 * setters; the rest are fixed after construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore.Update;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public class SumDailyScanStatsDataProjection
{
    /// <summary>
    /// The only required member; an object initializer without it does not compile.
    /// </summary>
    public required string ScanId { get; init; }

    /// <summary>
    /// Defaults to 0, but an explicit null can still be assigned since the type is nullable.
    /// </summary>
    public Int64? ScanResultProcessInfoProcessedFilesCountSum { get; init; } = 0;

    public Int64? ScanResultProcessInfoProcessedFilesSizeSum { get; init; } = 0;

    public Int64? ScanResultProcessInfoAllowedFilesCountSum { get; init; } = 0;

    public Int64? ScanResultProcessInfoAllowedFilesSizeSum { get; init; } = 0;

    public Int64? ScanResultProcessInfoBlockedFilesCountSum { get; init; } = 0;

    public Int64? ScanResultProcessInfoBlockedFilesSizeSum { get; init; } = 0;

    public Int64? ProcessingStateCanceledCountSum { get; init; } = 0;

    public Int64? ProcessingStateCanceledSizeSum { get; init; } = 0;

    public Int64? ScanResultProcessInfoInfectedFilesCountSum { get; init; } = 0;

    public Int64? ScanResultProcessInfoFilesWithVulnerabilitiesCountSum { get; init; } = 0;

    public Int64? ScanResultProcessInfoFilesWithSensitiveDataCountSum { get; init; } = 0;

    public Int64? ScanResultFileScanInfoFilesBlockedBySandboxCountSum { get; init; } = 0;

    /// <summary>
    /// The property initializer reads Empty once per new object, so each instance gets its own
    /// distribution rather than a shared one.
    /// </summary>
    public ScanFilesDistributionSum ScanFilesDistribution { get; init; } = ScanFilesDistributionSum.Empty;

    public Int64? SkippedFilesScanCountSum { get; init; } = 0;

    public Int64? ScannedFilesCountSum { get; init; } = 0;

    public Int64? FailedSanitizedFilesCountSum { get; init; } = 0;

    public Int64? SanitizedFilesCountSum { get; init; } = 0;

    public Int64? ProcessingStateFailedSizeSum { get; init; } = 0;

    public Int64? ProcessingStateFailedCountSum { get; init; } = 0;

    public Int64? TotalFilesSizeSum { get; init; } = 0;

    public Int64? TotalFilesCountSum { get; init; } = 0;

    public Int64? ProcessingStateInProgressFilesCountSum { get; init; } = 0;

    public Int64? ProcessingStateInProgressFilesSizeSum { get; init; } = 0;

    /// <summary>
    /// Unlike the init-only totals above, this and the next total can be assigned after the object
    /// exists.
    /// </summary>
    public Int64? RemediatedFilesCountSum { get; set; } = 0;

    public Int64? FailedRemediationFilesCountSum { get; set; } = 0;
}
