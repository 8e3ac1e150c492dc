/*
 * Redispatches in-progress jobs whose executor has stopped sending heartbeats. The work runs as a
 * MediatR command inside one repository transaction. It fetches up to ten jobs from
 * GetInProgressNoTtlJobs and hands them to HeartbeatCheckHelper. The helper republishes each job
 * that has neither a heartbeat key nor a redispatch marker, and the callback logs a warning for
 * each job it redispatches.
 */
using MediatR;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class HandleExecutorHeartbeatLostJobsCommandRequest : IRequest<Unit>;

internal sealed class HandleExecutorHeartbeatLostJobsCommandHandler(
    IScheduledJobRepository scheduledJobRepository,
    ICacheServiceFactory cacheServiceFactory,
    IEventBusService eventBusService)
    : IRequestHandler<HandleExecutorHeartbeatLostJobsCommandRequest, Unit>
{
    private const int BatchSize = 10;

    public async Task<Unit> Handle(HandleExecutorHeartbeatLostJobsCommandRequest request, CancellationToken cancellationToken)
    {
        var cacheHashService = cacheServiceFactory.CreateHashService();

        await scheduledJobRepository.ExecuteInTransaction(async () =>
        {
            var jobs = await scheduledJobRepository.GetInProgressNoTtlJobs(BatchSize, cancellationToken);
            // The helper's redispatch count is discarded. Per-job failures are logged inside the
            // helper and do not abort the rest of the batch.
            await HeartbeatCheckHelper.HandleJobsMissingHeartbeat(
                jobs,
                cacheHashService,
                eventBusService,
                job => Log.Warning(
                    "Scheduled job {JobId} ({JobName}) has no heartbeat — redispatching to executor queue",
                    job.Id, job.JobName),
                cancellationToken);
        }, cancellationToken);

        return Unit.Value;
    }
}
