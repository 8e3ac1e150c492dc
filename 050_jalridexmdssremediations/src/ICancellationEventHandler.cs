using System.Threading;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the interface for a cancellation event handler.
/// </summary>
public interface ICancellationEventHandler
{
    /// <summary>
    /// Removes all cancellation token sources associated with the specified scan ID from the cancellation map.
    /// </summary>
    /// <param name="key">The Scan ID to remove from the cancellation map.</param>
    /// <param name="shouldCancelCts">Represents whether the cts will be cancelled to let the current cts complete the task</param>
    public void RemoveAllCtFromCancellationMap(string key, bool shouldCancelCts);

    /// <summary>
    ///  Removes a cancellation token source from the cancellation map based on the scan ID, event ID, and object ID.
    /// </summary>
    /// <param name="shouldCancelCts">Represents whether the cts will be cancelled to let the current cts complete the task</param>
    public void RemoveCtFromCancellationMap(string scanId, Guid eventId, string objectId, bool shouldCancelCts);

    /// <summary>
    /// Registers a cancellation token source for a given scan ID, event ID, and object ID.
    /// </summary>
    public CancellationTokenSource RegisterCancellationTokenSource(Guid eventId, string scanId, string objectId,
        CancellationToken cancellationToken = default);
}
