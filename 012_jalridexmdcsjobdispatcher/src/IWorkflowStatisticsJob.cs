/*
 * A workflow statistics job with an on-demand run for one scan's remediation statistics.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.job.dispatcher;

internal interface IWorkflowStatisticsJob : IJob, IDisposable
{
    Task GenerateWorkflowRemediationsStatisticsOnDemand(string scanId, CancellationToken cancellationToken = default);
}
