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
            await _eventBusService.PublishExecuteScheduledJobEvent(new ExecuteScheduledJobEvent
            {
                JobId = job.Id,
                JobName = job.JobName,
                Payload = job.Payload,
                TenantId = job.TenantId ?? string.Empty
            }, job.CallbackQueue, cancellationToken);
            Log.Information("Dispatched scheduled job {JobId} ({JobName}) to {CallbackQueue}", job.Id, job.JobName, job.CallbackQueue);
        }

        return Unit.Value;
    }
}
