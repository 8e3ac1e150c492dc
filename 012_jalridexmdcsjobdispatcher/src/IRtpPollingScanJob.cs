/*
 * A real-time polling scan job with an extra call that resets the real-time scan status.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.job.dispatcher;

internal interface IRtpPollingScanJob : IJob, IDisposable
{
    Task ResetRealTimeScanStatus(CancellationToken cancellationToken = default);
}
