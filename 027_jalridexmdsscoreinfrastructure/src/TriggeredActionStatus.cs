/*
 * Progress of a triggered action: not started, in progress, completed.
 */
namespace jalridex.mdss.core.infrastructure;

public enum TriggeredActionStatus
{
    NotStarted,
    InProgress,
    Completed
}
