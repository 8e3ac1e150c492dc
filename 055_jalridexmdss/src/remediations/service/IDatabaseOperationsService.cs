/*
 * Startup hook the hosted service calls once the application has started.
 */
namespace jalridex.mdss.remediations.service;

internal interface IDatabaseOperationsService
{
    Task OnStarted(CancellationToken cancellationToken);
}
