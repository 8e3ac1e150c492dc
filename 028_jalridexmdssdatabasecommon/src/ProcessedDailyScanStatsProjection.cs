/*
 * Carries the processed-file count and byte size for daily scan statistics, both nullable so a
 * missing value is null rather than zero.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class ProcessedDailyScanStatsProjection
{
    public Int64? ScanResultProcessInfoProcessedFilesCountProjection { get; init; }

    public Int64? ScanResultProcessInfoProcessedFilesSizeProjection { get; init; }

    /// <summary>
    /// Each access returns a fresh instance with both values set to zero.
    /// </summary>
    public static ProcessedDailyScanStatsProjection Empty =>
        new ProcessedDailyScanStatsProjection
        {
            ScanResultProcessInfoProcessedFilesCountProjection = 0,
            ScanResultProcessInfoProcessedFilesSizeProjection = 0
        };
}
