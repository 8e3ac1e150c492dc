/*
 * Startup hook for scanning telemetry, with an optional cancellation token.
 */
namespace jalridex.mdcs.scanning.service;

internal interface IScanningTelemetryService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
