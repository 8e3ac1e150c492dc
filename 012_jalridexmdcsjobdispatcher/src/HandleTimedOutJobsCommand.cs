/*
 * Marks scheduled jobs that ran past their timeout as Failed. Inside one repository transaction it
 * takes up to ten timed-out jobs from the repository. For each job it logs a warning and writes
 * the Failed status with a fixed registry error message and the ExpiredWhileRunning reason.
 */
using MediatR;
using jalridex.mdss.exception;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class HandleTimedOutJobsCommandRequest : IRequest<Unit>;

internal sealed class HandleTimedOutJobsCommandHandler(IScheduledJobRepository scheduledJobRepository)
    : IRequestHandler<HandleTimedOutJobsCommandRequest, Unit>
{
    private const int BatchSize = 10;

    public async Task<Unit> Handle(HandleTimedOutJobsCommandRequest request, CancellationToken cancellationToken)
    {
        await scheduledJobRepository.ExecuteInTransaction(async () =>
        {
            var timedOutJobs = await scheduledJobRepository.GetTimedOutJobs(BatchSize, cancellationToken);

            foreach (var job in timedOutJobs)
            {
                // Used only in the log line: a job with TimeoutSeconds 120 reports 120s, and one
                // with null reports the environment default. Choosing which jobs count as timed
                // out is left to the repository.
                var timeoutSeconds = job.TimeoutSeconds ?? EnvironmentVariable.SchedulerJobTimeoutSeconds;
                Log.Warning(
                    "Scheduled job {JobId} ({JobName}) timed out after {TimeoutSeconds}s (StartedAt: {StartedAt}) — marking as Failed",
                    job.Id, job.JobName, timeoutSeconds, job.StartedAt);

                // Each job gets its own update call, so ten timed-out jobs mean ten calls within
                // the same transaction.
                await scheduledJobRepository.UpdateScheduledJobStatusAndResult(
                    job.Id,
                    ScheduledJobStatus.Failed,
                    MdsErrorMessage.Get(ErrorRegistry.JOB_DISPATCHER_ERRCD_3),
                    ScheduledJobFailureReason.ExpiredWhileRunning,
                    ScheduledJob.DefaultMaxAttempts,
                    null,
                    null,
                    cancellationToken);
            }
        }, cancellationToken);

        return Unit.Value;
    }
}
