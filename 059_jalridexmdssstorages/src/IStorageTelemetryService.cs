/*
 * Start hook implemented by StorageTelemetryService, which waits, then configures telemetry.
 */
namespace jalridex.mdss.storages;

public interface IStorageTelemetryService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
