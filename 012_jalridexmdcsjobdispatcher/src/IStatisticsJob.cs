/*
 * A statistics job that can also compute one scan's statistics on demand, optionally refreshing
 * the daily stats.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.job.dispatcher;

internal interface IStatisticsJob : IJob, IDisposable
{
    Task GenerateScanStatisticsOnDemand(
        string scanId,
        bool shouldRefreshDailyStats = false,
        CancellationToken cancellationToken = default);
}
