/*
 * Scan type filter; values match ScanType's Instant, Scheduled and RealTime.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ScanTypeFilter
{
    Instant,
    Scheduled,
    RealTime,
}
