/*
 * Lifecycle states of a scheduled job; Pending is 0 and so is the default value.
 */
namespace jalridex.mdcs.job.dispatcher;

internal enum ScheduledJobStatus
{
    Pending,
    InProgress,
    Completed,
    Failed
}
