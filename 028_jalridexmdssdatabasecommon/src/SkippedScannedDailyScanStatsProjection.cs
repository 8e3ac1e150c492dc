/*
 * Holds nullable daily skipped and scanned file counts. Empty returns a new zeroed instance on
 * every call, so changing one never affects another.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class SkippedScannedDailyScanStatsProjection
{
    public static SkippedScannedDailyScanStatsProjection Empty => new() { SkippedFilesCount = 0, ScannedFilesCount = 0 };

    public long? SkippedFilesCount { get; set; }

    public long? ScannedFilesCount { get; set; }
}
