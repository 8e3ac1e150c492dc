/*
 * Handles an empty MediatR request by running one transaction on the scheduled job repository.
 * Inside it, in-progress no-TTL jobs are fetched and passed with a cache hash service and the
 * event bus to HeartbeatCheckHelper, and a warning is logged when the returned count is positive.
 * The hash service is created once per Handle call, before the transaction starts.
 */
using MediatR;
using Serilog;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher
{

    /// <summary>
    /// Carries no data; sending it is what starts the recovery pass.
    /// </summary>
    internal sealed class RecoverStuckNoTtlJobsCommandRequest: IRequest<Unit>
    {
    }

    internal sealed class RecoverStuckNoTtlJobsCommandHandler(
        IScheduledJobRepository scheduledJobRepository,
        ICacheServiceFactory cacheServiceFactory,
        IEventBusService eventBusService
    ): IRequestHandler<RecoverStuckNoTtlJobsCommandRequest, Unit>
    {
        private IScheduledJobRepository _scheduledJobRepository = scheduledJobRepository;
        private ICacheServiceFactory _cacheServiceFactory = cacheServiceFactory;
        private IEventBusService _eventBusService = eventBusService;

        /// <summary>
        /// Passed to GetInProgressNoTtlJobs as its size argument, so each Handle call fetches a
        /// single batch.
        /// </summary>
        private const int BatchSize = 100;

        public async Task<Unit> Handle(RecoverStuckNoTtlJobsCommandRequest request, CancellationToken cancellationToken)
        {
            var cacheHashService = _cacheServiceFactory.CreateHashService();
            var redispatchCount = 0;

            await _scheduledJobRepository.ExecuteInTransaction(async () =>
            {
                var stuckJobs = await _scheduledJobRepository.GetInProgressNoTtlJobs(BatchSize, cancellationToken);
                // The count is assigned inside the transaction callback to the local captured from
                // the outer method.
                redispatchCount = await HeartbeatCheckHelper.HandleJobsMissingHeartbeat(
                    stuckJobs, cacheHashService, _eventBusService, null, cancellationToken);

                if (redispatchCount > 0)
                {
                    Log.Warning("Startup recovery: redispatched {Count} stuck InProgress no-TTL jobs without heartbeat", redispatchCount);
                }
            }, cancellationToken);

            return Unit.Value;
        }
    }
}
