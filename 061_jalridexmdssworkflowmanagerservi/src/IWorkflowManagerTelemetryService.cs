/*
 * Declares a telemetry startup hook; omitting the token means it cannot be cancelled.
 */
namespace jalridex.mdss.workflowmanager.service
{
    internal interface IWorkflowManagerTelemetryService
    {
        Task OnStarted(CancellationToken cancellationToken = default);
    }
}
