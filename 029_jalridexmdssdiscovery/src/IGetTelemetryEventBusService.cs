/*
 * Requests the telemetry configuration over the bus; the result may be null.
 */
namespace jalridex.mdss.discovery;

public interface IGetTelemetryEventBusService
{
    Task<GetTelemetryConfigRpcResponse?> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default);
}
