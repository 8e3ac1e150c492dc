using System;

namespace jalridex.mdcs.scanning;

/// <summary>
/// Timeout applied to a scan as a whole.
/// </summary>
public sealed class ScanSettings
{
    public TimeSpan ScanTimeout { get; init; }
}
