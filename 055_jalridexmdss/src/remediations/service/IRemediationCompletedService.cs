/*
 * Declares a single startup hook, OnStarted, whose cancellation token has no default.
 */
namespace jalridex.mdss.remediations.service;
internal interface IRemediationCompletedService
{
    Task OnStarted(CancellationToken cancellationToken);
}
