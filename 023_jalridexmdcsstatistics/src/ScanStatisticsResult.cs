using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.statistics;

/// <summary>
/// This class represents the result from different kind of statistics queries like <see cref="IReportManager"/>.
/// </summary>
public sealed class ScanStatisticsResult
{
    /// <summary>
    /// The scan's identifier.
    /// </summary>
    public string? Id { get; init; }

    /// <summary>
    /// The count of the pending (in progress) files of the scan.
    /// </summary>
    public long PendingFilesCount { get; init; }

    /// <summary>
    /// The count of the allowed files of the scan.
    /// </summary>
    public long AllowedFilesCount { get; init; }

    /// <summary>
    /// The count of the blocked files of the scan.
    /// </summary>
    public long BlockedFilesCount { get; init; }

    /// <summary>
    /// The count of the sanitized files of the scan.
    /// </summary>
    public long SanitizedFilesCount { get; init; }
    /// <summary>
    /// The count of the failed sanitized files of the scan.
    /// </summary>
    public long FailedSanitizedFilesCount { get; init; }
    /// <summary>
    /// The count of the remediated files of the scan.
    /// </summary>
    public long RemediatedFilesCount { get; init; }
    /// <summary>
    /// The count of the total files of the scan.
    /// </summary>
    public long TotalFilesCount { get; init; }
    /// <summary>
    /// The count of the processing failed files of the scan.
    /// </summary>
    public long ProcessingFailedCount { get; init; }
    /// <summary>
    /// The count of the procesing failed remediation files of the scan.
    /// </summary>
    public long ProcessingFailedRemediationCount { get; init; }
    /// <summary>
    /// The count of the processed files of the scan.
    /// </summary>
    public long ProcessedFilesCount { get; init; }
    /// <summary>
    /// Scan files distribution.
    /// </summary>
    public ScanFilesDistributionDto? ScanFilesDistribution { get; set; }
    /// <summary>
    /// Skipped file scan counter.
    /// </summary>
    public long SkippedFilesScanCount { get; set; }
    /// <summary>
    /// Files infected.
    /// </summary>
    public long InfectedFilesCount { get; set; }
    /// <summary>
    /// Files with vulnerabilities.
    /// </summary>
    public long FilesWithVulnerabilitiesCount { get; set; }
    /// <summary>
    /// Files with sensitive data.
    /// </summary>
    public long FilesWithSensitiveDataCount { get; set; }
    /// <summary>
    /// Blocked by Sandbox.
    /// </summary>
    public long FilesBlockedBySandboxCount { get; set; }
    /// <summary>
    /// Files scanned files counter.
    /// </summary>
    public long ScannedFilesCount { get; set; }
}
