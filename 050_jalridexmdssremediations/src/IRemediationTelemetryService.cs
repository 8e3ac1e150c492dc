/*
 * Declares a single asynchronous start hook, with an optional cancellation token, for remediation
 * telemetry.
 */
namespace jalridex.mdss.remediations;

public interface IRemediationTelemetryService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
