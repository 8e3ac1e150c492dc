using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Stateless helper for executor heartbeat check logic.
/// Provides checking and redispatching of jobs missing executor heartbeat.
/// </summary>
internal static class HeartbeatCheckHelper
{
    /// <summary>
    /// Checks each job's heartbeat and redispatches those missing beyond the threshold.
    /// </summary>
    /// <param name="jobs">Jobs to check (already filtered to those past detection threshold).</param>
    /// <param name="cacheHashService">Cache hash service instance scoped by caller (DI or factory).</param>
    /// <param name="eventBusService">Event bus service instance scoped by caller (DI or factory).</param>
    /// <param name="onRedispatch">Optional callback invoked after a job is successfully redispatched (used for job-level tracing).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Number of jobs redispatched, or 0.</returns>
    internal static async Task<int> HandleJobsMissingHeartbeat(
        IReadOnlyList<ScheduledJob> jobs,
        ICacheHashService cacheHashService,
        IEventBusService eventBusService,
        Action<ScheduledJob>? onRedispatch,
        CancellationToken cancellationToken)
    {
        var redispatchCount = 0;

        // Per-job failures are logged and skipped. Cancellation is logged and rethrown so the
        // whole batch stops.
        foreach (var job in jobs)
        {
            try
            {
                if (await TryRedispatchJobMissingHeartbeatAsync(job, cacheHashService, eventBusService, onRedispatch, cancellationToken))
                    redispatchCount++;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "HeartbeatCheck failed for job {JobId} ({JobName})", job.Id, job.JobName);
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, "HeartbeatCheck operation was canceled for job {JobId} ({JobName})", job.Id, job.JobName);
                throw;
            }
        }

        return redispatchCount;
    }

    /// <summary>
    /// No expiration span is set here, so the marker's lifetime depends on the cache service's
    /// handling of AbsoluteTimer.
    /// </summary>
    private static readonly CacheOptions RedispatchKeyOptions = new()
    {
        ExpirationType = ExpirationType.AbsoluteTimer
    };

    /// <summary>
    /// Checks heartbeat for a single job and redispatches if missing and not already redispatched.
    /// Returns true if redispatch was performed.
    /// </summary>
    private static async Task<bool> TryRedispatchJobMissingHeartbeatAsync(
        ScheduledJob job,
        ICacheHashService cacheHashService,
        IEventBusService eventBusService,
        Action<ScheduledJob>? onRedispatch,
        CancellationToken cancellationToken)
    {
        var heartbeatKey = "executor_heartbeat:" + job.Id;
        // A live heartbeat means the executor is still working, so nothing is done.
        var hasHeartbeat = await cacheHashService.CacheItemKeyExists(heartbeatKey, cancellationToken);
        if (hasHeartbeat)
            return false;

        var redispatchedKey = "executor_job_redispatched:" + job.Id;
        // The marker allows a single redispatch per job while it exists. The job stays InProgress
        // and waits for the executor.
        if (await cacheHashService.CacheItemKeyExists(redispatchedKey, cancellationToken))
        {
            Log.Debug("Scheduled job {JobId} ({JobName}) has no heartbeat but was already redispatched — keeping InProgress, waiting for executor", job.Id, job.JobName);
            return false;
        }

        var evt = new ExecuteScheduledJobEvent
        {
            JobId = job.Id,
            JobName = job.JobName,
            Payload = job.Payload,
            TenantId = job.TenantId ?? string.Empty
        };

        await eventBusService.PublishExecuteScheduledJobEvent(evt, job.CallbackQueue, cancellationToken);

        // The marker is written only after the publish succeeds, so a failed publish is retried on
        // the next run. A failure in this write alone can lead to a second publish.
        await cacheHashService.Set(redispatchedKey, true, RedispatchKeyOptions, cancellationToken);

        onRedispatch?.Invoke(job);
        return true;
    }
}
