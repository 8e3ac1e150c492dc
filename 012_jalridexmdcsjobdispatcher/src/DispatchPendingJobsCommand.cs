/*
 * Claims a batch of pending scheduled jobs for a handler that holds the job repository and the
 * event bus. ClaimPendingJobs reads up to BatchSize pending jobs. It drops singleton jobs that
 * already have a run in progress for the same job name and tenant, then keeps only the jobs whose
 * Pending-to-InProgress update the repository reports as successful.
 */
using MediatR;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class DispatchPendingJobsCommandRequest : IRequest<Unit>;

internal sealed partial class DispatchPendingJobsCommandHandler
    : IRequestHandler<DispatchPendingJobsCommandRequest, Unit>
{
    private IScheduledJobRepository _scheduledJobRepository;
    private IEventBusService _eventBusService;
    /// <summary>
    /// Caps each claim pass at ten jobs; further pending jobs wait for a later pass.
    /// </summary>
    private const int BatchSize = 10;

    public DispatchPendingJobsCommandHandler(
        IScheduledJobRepository scheduledJobRepository,
        IEventBusService eventBusService)
    {
        _scheduledJobRepository = scheduledJobRepository;
        _eventBusService = eventBusService;
    }

    private static async Task<IEnumerable<ScheduledJob>> ClaimPendingJobs(
        IScheduledJobRepository scheduledJobRepository,
        CancellationToken cancellationToken)
    {
        var pendingJobs = await scheduledJobRepository.GetPendingJobs(BatchSize, cancellationToken);

        var claimed = new List<ScheduledJob>();

        foreach (var job in pendingJobs)
        {
            // Singleton enforcement: skip if another instance of this job is already in progress for the same tenant.
            if (job.IsSingleton)
            {
                // The singleton check runs before the claim. A skipped job is never updated here,
                // so it stays Pending and is offered again on a later pass.
                var singletonExists = await scheduledJobRepository.ExistsSingletonInProgress(job.JobName, job.TenantId, cancellationToken);
                if (singletonExists)
                {
                    Log.Debug("Singleton job {JobName} for tenant {TenantId} is already in progress, skipping {JobId}", job.JobName, job.TenantId, job.Id);
                    continue;
                }
            }

            // Atomic claim: only succeeds if still Pending — prevents double-claim
            // if a concurrent dispatcher instance already picked this job up.
            var wasClaimed = await scheduledJobRepository.UpdatePendingJobToInProgress(job.Id, cancellationToken);
            if (wasClaimed)
                claimed.Add(job);
        }

        // Holds only the jobs claimed in this pass, and is empty when nothing was pending or every
        // claim failed.
        return claimed;
    }
}
