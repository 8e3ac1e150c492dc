/*
 * Declares a single asynchronous start hook, with an optional cancellation token, for remediation
 * actions.
 */
namespace jalridex.mdss.remediations;

public interface IRemediationActionsService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
