/*
 * Telemetry service whose startup work runs in OnStarted; the token is optional.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.job.dispatcher;

internal interface IJobDispatcherTelemetryService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
