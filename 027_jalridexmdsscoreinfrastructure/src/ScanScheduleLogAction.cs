/*
 * Change made to a scan schedule, as recorded in logs.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ScanScheduleLogAction
{
    Add,
    Update,
    Delete,
    Import,
    Skip,
}
