/*
 * Scan state filter; same order and values as ScanningState's first five members.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ScanStateFilter
{
    NotStarted, 
    Running,
    Cancelled,
    Failed,
    Completed,
}
