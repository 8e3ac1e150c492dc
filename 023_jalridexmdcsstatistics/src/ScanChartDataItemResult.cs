/*
 * Holds one date's scan counters for a chart, each a long defaulting to 0, plus an optional
 * file-type distribution that stays null until assigned.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.statistics;

/// <summary>
/// Represent the scan statistics on a specific date.
/// </summary>
public sealed class ScanChartDataItemResult
{
    public long TotalProcessedFilesCounter { get; init; }
    public long TotalProcessedFilesQuantity { get; init; }
    public long BlockedFilesCounter { get; init; }
    public long BlockedFilesQuantity { get; init; }
    public long AllowedFilesCounter { get; init; }
    public long SensitiveFilesCounter { get; init; }
    public long VulnerableFilesCounter { get; init; }
    public long InfectedFilesCounter { get; init; }
    public long BlockedBySandboxCounter { get; init; }
    /// <summary>
    /// This member and the two after it use set rather than init, so they can be filled in after
    /// the object is built, while the counters above are fixed once initialized.
    /// </summary>
    public ScanFilesDistributionDto? ScanFilesDistributionCounters { get; set; }
    public long SkippedFilesScanCounter { get; set; }
    public long ScannedFilesCounter { get; set; }
}
