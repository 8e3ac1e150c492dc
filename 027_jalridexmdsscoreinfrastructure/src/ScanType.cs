namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Same order as ScanTypeFilter; Instant is 0 in both.
/// </summary>
public enum ScanType
{
    Instant,
    Scheduled,
    RealTime,
    FirstShot,
    Full,
    RePostDiscovery,
    ScanJob
}
