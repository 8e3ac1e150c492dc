/*
 * Top-level dispatcher service: startup work in OnStarted, plus a handler that answers telemetry
 * configuration requests with a response.
 */
using System.Threading.Tasks;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.job.dispatcher;

internal interface IJobDispatcherService
{
    Task OnStarted(CancellationToken cancellationToken);

    Task<jalridex.mdss.eventbus.GetTelemetryConfigRpcResponse> GetTelemetryConfigHandler(jalridex.mdss.eventbus.GetTelemetryConfigRpcEvent request, CancellationToken cancellationToken);
}
