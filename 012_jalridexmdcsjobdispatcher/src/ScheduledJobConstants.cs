/*
 * Key prefixes for executor heartbeat and redispatch records; each ends in a colon, ready for a
 * suffix.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher;

internal static class ScheduledJobConstants
{
    public const string ExecutorHeartbeatKeyPrefix = "executor_heartbeat:";
    public const string ExecutorJobRedispatchedKeyPrefix = "executor_job_redispatched:";
}
