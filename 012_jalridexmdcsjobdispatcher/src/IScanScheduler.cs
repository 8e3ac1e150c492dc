/*
 * Scan scheduler: Start brings it up. After that, schedules are added or removed by schedule id,
 * each scoped to a tenant id.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.job.dispatcher;

internal interface IScanScheduler
{
    Task Start(CancellationToken cancellationToken = default);
    Task AddScanSchedule(string scanScheduleId, string tenantId, CancellationToken cancellationToken = default);
    Task RemoveSchedule(string scanScheduleId, string tenantId, CancellationToken cancellationToken = default);
}
