/*
 * Carries the failed-file count and size for scan statistics as nullable init-only values.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public sealed class ScanStatsFailedFilesProjection
{
    public Int64? ProcessingStateFailedCount { get; init; }

    public Int64? ProcessingStateFailedSize { get; init; }

    /// <summary>
    /// Each access returns a new instance with both values at zero.
    /// </summary>
    public static ScanStatsFailedFilesProjection Empty => new ScanStatsFailedFilesProjection()
    {
        ProcessingStateFailedCount = 0,
        ProcessingStateFailedSize = 0
    };
}
