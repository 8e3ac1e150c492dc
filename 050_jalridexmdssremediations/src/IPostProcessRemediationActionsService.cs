/*
 * Declares a single asynchronous start hook, with an optional cancellation token, for
 * post-processing.
 */
namespace jalridex.mdss.remediations;

public interface IPostProcessRemediationActionsService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
