/*
 * Declares one asynchronous call, taking only a cancellation token, that returns the telemetry
 * configuration RPC response.
 */
namespace jalridex.mdss.remediations;

public interface IGetTelemetryEventBusService
{
    public Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default);
}
