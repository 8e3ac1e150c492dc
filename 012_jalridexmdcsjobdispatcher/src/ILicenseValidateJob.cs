/*
 * A license job that can also run a validation on demand, apart from its normal start.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.job.dispatcher;

internal interface ILicenseValidateJob : IJob, IDisposable
{
    Task StartJobOnDemand(CancellationToken cancellationToken = default);
}
