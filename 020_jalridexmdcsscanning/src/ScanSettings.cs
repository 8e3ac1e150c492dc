using System;

namespace jalridex.mdcs.scanning;

/// <summary>
/// Timeout applied to a scan as a whole.
/// </summary>
public sealed class ScanSettings
{
    public TimeSpan ScanTimeout { get; init; }
    /// <summary>
    /// Pause between two polls for the scan result.
    /// </summary>
    public int ScanProgressPauseMs { get; init; }
    public bool DebugScanResultJson { get; init; }
}
