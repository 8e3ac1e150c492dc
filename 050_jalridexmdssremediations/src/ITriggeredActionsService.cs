namespace jalridex.mdss.remediations;

/// <summary>
/// Subscribes to the triggered actions (revert of an encrypted object) for the worker's protocol.
/// </summary>
public interface ITriggeredActionsService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
