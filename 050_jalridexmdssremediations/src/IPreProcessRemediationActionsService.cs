/*
 * Declares a single asynchronous start hook, with an optional cancellation token, for
 * pre-processing.
 */
namespace jalridex.mdss.remediations;

public interface IPreProcessRemediationActionsService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
