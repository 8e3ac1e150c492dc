/*
 * Base contract for dispatcher jobs: an async start plus disposal.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.job.dispatcher;

internal interface IJob : IDisposable
{
    Task StartJob(CancellationToken cancellationToken = default);
}
