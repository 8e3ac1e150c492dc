/*
 * Request-only contract that StorageTelemetryService resolves to fetch telemetry configuration.
 */
namespace jalridex.mdss.storages;

public interface IGetTelemetryEventBusService
{
    Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default);
}
