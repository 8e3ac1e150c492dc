using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Persistence for scheduled jobs, which move from Pending to InProgress to Completed or Failed.
/// </summary>
internal interface IScheduledJobRepository
{
    Task<bool> Add(ScheduledJob job, CancellationToken ct);
    /// <summary>
    /// Returns false when the job is not added, so each job name and tenant has at most one such
    /// job.
    /// </summary>
    Task<bool> TryAddSingleton(ScheduledJob job, CancellationToken ct);
    Task<IReadOnlyList<ScheduledJob>> GetPendingJobs(int batchSize, CancellationToken ct);
    Task<IReadOnlyList<ScheduledJob>> GetTimedOutJobs(int batchSize, CancellationToken ct);
    /// <summary>
    /// Returns false when the job is no longer Pending, so only one worker can claim it.
    /// </summary>
    Task<bool> UpdatePendingJobToInProgress(string jobId, CancellationToken ct);

    /// <summary>
    /// Applies the update only while the job is InProgress; a false result means nothing was
    /// updated.
    /// </summary>
    Task<bool> UpdateInProgressJob(string jobId,
        Expression<Func<SetPropertyCalls<ScheduledJob>, SetPropertyCalls<ScheduledJob>>> updateDefinition,
        CancellationToken ct);

    Task<bool> ExistsSingletonInProgress(string jobName, string tenantId, CancellationToken ct);
    /// <summary>
    /// Returns the number of rows removed, which is zero when nothing is older than the cutoff.
    /// </summary>
    Task<int> DeleteCompletedOlderThan(DateTime cutoff, CancellationToken ct);
    Task<IReadOnlyList<ScheduledJob>> GetInProgressNoTtlJobs(int batchSize, CancellationToken ct);
    Task<bool> ExistsPendingSingleton(string jobName, string tenantId, CancellationToken ct);
    /// <summary>
    /// Replaces the payload of a pending singleton instead of queuing a second job.
    /// </summary>
    Task UpdatePendingSingletonPayload(string jobName, string tenantId, string payload, CancellationToken ct);
    /// <summary>
    /// Runs the operation in one transaction so several repository calls commit or roll back
    /// together.
    /// </summary>
    Task<ScheduledJob?> GetById(string jobId, string? tenantId, CancellationToken ct);
    /// <summary>
    /// Records a failed run: the job returns to Pending while RetryCount is below MaxRetries, else it
    /// ends in the given status.
    /// </summary>
    Task<bool> IncrementRetryCount(string jobId, ScheduledJobStatus status, string? errorMessage, CancellationToken ct);
    /// <summary>
    /// Completes the job and returns false when its completion was already triggered.
    /// </summary>
    Task<bool> MarkCompletionTriggered(string jobId, CancellationToken ct);
    /// <summary>
    /// Ends the job in the given status with the failure reason and message; null arguments keep the
    /// stored values.
    /// </summary>
    Task<bool> UpdateScheduledJobStatusAndResult(string jobId, ScheduledJobStatus status, string errorMessage,
        string failureReason, int maxAttempts, int? retryCount, bool? completionTriggered, CancellationToken ct);
    Task<T> ExecuteInTransaction<T>(Func<Task<T>> operation, CancellationToken ct);
    Task ExecuteInTransaction(Func<Task> operation, CancellationToken ct);
}
