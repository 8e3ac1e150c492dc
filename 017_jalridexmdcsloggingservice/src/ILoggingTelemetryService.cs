namespace jalridex.mdcs.logging.service;

/// <summary>
/// Applies the telemetry configuration the job dispatcher holds, once at start.
/// </summary>
public interface ILoggingTelemetryService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
