/*
 * Tracks cancellation sources per scan and event ID, and removes one entry or all entries under a
 * key, optionally cancelling them.
 */
namespace jalridex.mdss.discovery;

public interface ICancellationEventHandler
{
    CancellationTokenSource RegisterCancellationToken(Guid eventId, string scanId, CancellationToken cancellationToken = default);
    void RemoveAllCtFromCancellationMap(string key, bool shouldCancelCts);
    void RemoveCtFromCancellationMap(string scanId, Guid eventId, bool shouldCancelCts);
}
