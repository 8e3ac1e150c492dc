/*
 * Exposes only OnStarted, which takes a caller-supplied cancellation token.
 */
namespace jalridex.mdss.remediations.service;
internal interface IRemediationsService
{
    Task OnStarted(CancellationToken cancellationToken);
}
