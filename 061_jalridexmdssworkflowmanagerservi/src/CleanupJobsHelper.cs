/*
 * Runs scheduled cleanup jobs and queues new ones over the event bus. RunScheduledCleanupJob uses
 * the active job tracker to stop this instance from running the same job twice. It then publishes
 * an executor heartbeat, runs the caller's cleanup delegate, reports the outcome as a
 * ScheduledJobCompletionEvent and releases the tracker entry however the run ends. Each Schedule
 * method serializes a payload to JSON and publishes an AddScheduledJobEvent for the current
 * tenant, naming the queue that the job should later be delivered on for execution.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal static class CleanupJobsHelper
{
  /// <summary>
  /// Shared executor for every cleanup kind; cleanupKindTitle only labels log lines. Any exception
  /// from the heartbeat, the delegate or the success publish lands in the catch and is reported as
  /// a failed completion.
  /// </summary>
  internal static async Task RunScheduledCleanupJob(
      ExecuteScheduledJobEvent message,
      IEventBusService eventBusService,
      IActiveJobTracker activeJobTracker,
      string cleanupKindTitle,
      Func<CancellationToken, Task<bool>> executeCoreAsync,
      CancellationToken cancellationToken)
  {
    // When TrackJob returns false, the message is dropped before the try block, so the finally
    // never runs and the entry held by the execution already in progress stays in place.
    if (!activeJobTracker.TrackJob(message.JobId, message.TenantId))
    {
      Log.Warning("{CleanupKind} cleanup job {JobId} is already being executed by this instance, dropping duplicate message", cleanupKindTitle, message.JobId);
      return;
    }

    Log.Information("Executing {CleanupKind} cleanup job {JobId}", cleanupKindTitle, message.JobId);

    try
    {
      await eventBusService.PublishExecutorHeartbeatEvent(
          new ExecutorHeartbeatEvent { ActiveJobIds = [message.JobId], TenantId = message.TenantId },
          cancellationToken);
      // A false result logs a warning and returns without publishing any completion event; the
      // finally still untracks the job.
      if (!await executeCoreAsync(cancellationToken))
      {
        Log.Warning("{CleanupKind} cleanup job {JobId} failed to clean up dependencies", cleanupKindTitle, message.JobId);
        return;
      }
      // Completion events use CancellationToken.None, so a cancelled job token does not stop the
      // outcome from being published.
      await eventBusService.Publish(new ScheduledJobCompletionEvent
      {
        JobId = message.JobId,
        IsSuccess = true,
        TenantId = message.TenantId,
      }, CancellationToken.None);
      Log.Information("{CleanupKind} cleanup job {JobId} completed successfully", cleanupKindTitle, message.JobId);
    }
    catch (Exception exception)
    {
      Log.Error(exception, "{CleanupKind} cleanup job {JobId} failed", cleanupKindTitle, message.JobId);
      await eventBusService.Publish(new ScheduledJobCompletionEvent
      {
        JobId = message.JobId,
        IsSuccess = false,
        ErrorMessage = exception.Message,
        TenantId = message.TenantId,
      }, CancellationToken.None);
    }
    finally
    {
      // Runs on success, on a false result and on an exception alike, so a later message can track
      // the same job id again.
      activeJobTracker.UntrackJob(message.JobId);
    }
  }

  /// <summary>
  /// Scan cleanup is the only job kind here queued with IsSingleton false. A null result from the
  /// serializer throws InvalidOperationException before anything is published.
  /// </summary>
  internal static async Task ScheduleScanCleanupJob(
      IEventBusService eventBusService,
      IEventBusTenantProvider eventBusTenantProvider,
      ScanCleanupJobPayload scanCleanupPayload,
      CancellationToken cancellationToken)
  {
    await eventBusService.PublishAddScheduledJobEvent(new AddScheduledJobEvent
    {
      TenantId = eventBusTenantProvider.TenantId,
      CallerServiceName = "WorkflowManager",
      JobName = "ScanCleanup",
      Payload = JsonParser<ScanCleanupJobPayload>.Serialize(scanCleanupPayload)
          ?? throw new InvalidOperationException("Failed to serialize ScanCleanupJobPayload for scan " + scanCleanupPayload.ScanId),
      CallbackQueue = "execute_scan_cleanup_job_queue",
      MaxRetries = 0,
      TtlSeconds = 0,
      IsSingleton = false,
    }, cancellationToken);
  }

  /// <summary>
  /// Same shape as the scan cleanup job but queued as a singleton; scanId is used only in the
  /// serialization error message.
  /// </summary>
  internal static async Task ScheduleFilePartitionCleanupJob(
      IEventBusService eventBusService,
      IEventBusTenantProvider eventBusTenantProvider,
      FilePartitionCleanupJobPayload filePartitionCleanupPayload,
      string scanId,
      CancellationToken cancellationToken)
  {
    await eventBusService.PublishAddScheduledJobEvent(new AddScheduledJobEvent
    {
      TenantId = eventBusTenantProvider.TenantId,
      CallerServiceName = "WorkflowManager",
      JobName = "FilePartitionCleanup",
      Payload = JsonParser<FilePartitionCleanupJobPayload>.Serialize(filePartitionCleanupPayload)
          ?? throw new InvalidOperationException("Failed to serialize PartitionCleanupJobPayload for scan " + scanId),
      CallbackQueue = "execute_file_partition_cleanup_job_queue",
      MaxRetries = 0,
      TtlSeconds = 0,
      IsSingleton = true,
    }, cancellationToken);
  }

  internal static async Task ScheduleObjectIdentityCleanupJob(
      IEventBusService eventBusService,
      IEventBusTenantProvider eventBusTenantProvider,
      ObjectIdentityCleanupJobPayload objectIdentityCleanupPayload,
      string scanId,
      CancellationToken cancellationToken)
  {
    await eventBusService.PublishAddScheduledJobEvent(new AddScheduledJobEvent
    {
      TenantId = eventBusTenantProvider.TenantId,
      CallerServiceName = "WorkflowManager",
      JobName = "ObjectIdentityCleanup",
      Payload = JsonParser<ObjectIdentityCleanupJobPayload>.Serialize(objectIdentityCleanupPayload)
          ?? throw new InvalidOperationException("Failed to serialize IdentityCleanupJobPayload for scan " + scanId),
      CallbackQueue = "execute_object_identity_cleanup_job_queue",
      MaxRetries = 0,
      TtlSeconds = 0,
      IsSingleton = true,
    }, cancellationToken);
  }
}
