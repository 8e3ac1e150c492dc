/*
 * Carries the canceled-file count and size for daily scan statistics as nullable values, so an
 * absent result stays distinguishable from zero.
 */
using System;
using System.Diagnostics.CodeAnalysis;


namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class ProcessedCancelledDailyScanStatsProjection
{
    public Int64? ProcessingStateCanceledCountProjection { get; init; }

    public Int64? ProcessingStateCanceledSizeProjection { get; init; }

    /// <summary>
    /// Builds a new zeroed instance on every access, giving callers a substitute for missing
    /// values.
    /// </summary>
    public static ProcessedCancelledDailyScanStatsProjection Empty =>
        new ProcessedCancelledDailyScanStatsProjection
        {
            ProcessingStateCanceledCountProjection = 0,
            ProcessingStateCanceledSizeProjection = 0
        };
}
