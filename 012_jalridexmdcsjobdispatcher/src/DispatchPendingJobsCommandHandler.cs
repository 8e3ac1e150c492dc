using MediatR;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal sealed partial class DispatchPendingJobsCommandHandler
{
    /// <summary>
    /// Sends each job this instance claimed to the executor queue its caller named.
    /// </summary>
    public async Task<Unit> Handle(DispatchPendingJobsCommandRequest request, CancellationToken cancellationToken)
    {
        foreach (var job in await ClaimPendingJobs(_scheduledJobRepository, cancellationToken))
        {
            // A job that can't be sent (e.g. a callback queue not ending in "_queue") fails alone, as a failed try.
            try
            {
                await _eventBusService.PublishExecuteScheduledJobEvent(new ExecuteScheduledJobEvent
                {
                    JobId = job.Id,
                    JobName = job.JobName,
                    Payload = job.Payload,
                    TenantId = job.TenantId ?? string.Empty
                }, job.CallbackQueue, cancellationToken);
                Log.Information("Dispatched scheduled job {JobId} ({JobName}) to {CallbackQueue}", job.Id, job.JobName, job.CallbackQueue);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "Failed to dispatch scheduled job {JobId} ({JobName}) to {CallbackQueue}", job.Id, job.JobName, job.CallbackQueue);
                await _scheduledJobRepository.IncrementRetryCount(job.Id, ScheduledJobStatus.Failed, ex.Message, cancellationToken);
            }
        }

        return Unit.Value;
    }
}
