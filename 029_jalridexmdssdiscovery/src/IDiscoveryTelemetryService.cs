/*
 * Startup hook that DiscoveryTelemetryService implements to configure telemetry once.
 */
namespace jalridex.mdss.discovery;

public interface IDiscoveryTelemetryService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
