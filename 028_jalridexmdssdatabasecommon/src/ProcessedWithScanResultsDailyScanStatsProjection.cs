/*
 * Groups the scan-outcome figures for daily statistics: allowed and blocked counts with their
 * sizes, plus infected, vulnerable, sensitive-data and sandbox-blocked counts. Every property is a
 * nullable init-only Int64, so values are fixed once the object is built and an unset figure reads
 * as null.
 */
using System;
using System.Diagnostics.CodeAnalysis;


namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class ProcessedWithScanResultsDailyScanStatsProjection
{
    /// <summary>
    /// Count and size come in pairs only for allowed and blocked files; the remaining four figures
    /// are counts alone.
    /// </summary>
    public Int64? ScanResultProcessInfoAllowedFilesCountProjection { get; init; }

    public Int64? ScanResultProcessInfoAllowedFilesSizeProjection { get; init; }

    public Int64? ScanResultProcessInfoBlockedFilesCountProjection { get; init; }

    public Int64? ScanResultProcessInfoBlockedFilesSizeProjection { get; init; }

    public Int64? ScanResultProcessInfoInfectedFilesCountProjection { get; init; }

    public Int64? ScanResultProcessInfoFilesWithVulnerabilitiesCountProjection { get; init; }

    public Int64? ScanResultProcessInfoFilesWithSensitiveDataCountProjection { get; init; }

    public Int64? ScanResultFileScanInfoFilesBlockedBySandboxCountProjection { get; init; }

    /// <summary>
    /// Returns a new object on each access with all eight figures at zero, unlike a
    /// default-constructed instance where each is null.
    /// </summary>
    public static ProcessedWithScanResultsDailyScanStatsProjection Empty => new ProcessedWithScanResultsDailyScanStatsProjection
    {
        ScanResultProcessInfoAllowedFilesCountProjection = 0,
        ScanResultProcessInfoAllowedFilesSizeProjection = 0,
        ScanResultProcessInfoBlockedFilesCountProjection = 0,
        ScanResultProcessInfoBlockedFilesSizeProjection = 0,
        ScanResultProcessInfoInfectedFilesCountProjection = 0,
        ScanResultProcessInfoFilesWithVulnerabilitiesCountProjection = 0,
        ScanResultProcessInfoFilesWithSensitiveDataCountProjection = 0,
        ScanResultFileScanInfoFilesBlockedBySandboxCountProjection = 0,
    };
}
