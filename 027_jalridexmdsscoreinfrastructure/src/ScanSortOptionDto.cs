/*
 * Sort key for scan lists; three aliases all mean StartTime.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ScanSortOptionDto
{
    StartTime,
    Name,
    WorkflowId,
    ScanStartTime = StartTime,
    LastScanStart = StartTime,
    StartedAt = StartTime,
}
