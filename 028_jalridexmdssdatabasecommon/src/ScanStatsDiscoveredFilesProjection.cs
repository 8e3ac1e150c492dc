/*
 * Carries discovered-file figures for scan statistics: the count and size still in progress and
 * the overall total count and size, all nullable and init-only.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public sealed class ScanStatsDiscoveredFilesProjection
{
    public Int64? ProcessingStateInProgressFilesCount { get; init; }

    public Int64? ProcessingStateInProgressFilesSize { get; init; }

    public Int64? TotalFilesCount { get; init; }

    public Int64? TotalFilesSize { get; init; }

    /// <summary>
    /// Each access yields a new instance with all four figures at zero rather than null.
    /// </summary>
    public static ScanStatsDiscoveredFilesProjection Empty => new ScanStatsDiscoveredFilesProjection()
    {
        ProcessingStateInProgressFilesCount = 0,
        ProcessingStateInProgressFilesSize = 0,
        TotalFilesCount = 0,
        TotalFilesSize = 0
    };
}
