/*
 * Tracks one cancellation source per scan and event pair in a concurrent map.
 * RegisterCancellationToken creates and stores a source. The remove methods take sources out of
 * the map, cancel them first when asked, and then dispose them. A source leaves the map at most
 * once, so the remove methods and the caller-token callback can race without cancelling or
 * disposing the same source twice.
 */
using System.Collections.Concurrent;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.discovery;

public sealed class CancellationEventHandler : ICancellationEventHandler
{
    /// <summary>
    /// Every key comes from GetCancellationDictionaryKey, so each one has the form scanId-eventId.
    /// </summary>
    private ConcurrentDictionary<string, CancellationTokenSource> CancellationTokensMap { get; } = new();

    public CancellationTokenSource RegisterCancellationToken(Guid eventId, string scanId,
        CancellationToken cancellationToken = default)
    {
        CancellationTokenSource cts = new();
        // If the key is already present, TryAdd keeps the existing entry and the new source is
        // returned untracked.
        CancellationTokensMap.TryAdd(GetCancellationDictionaryKey(scanId, eventId), cts);
        // When the caller's token fires, the entry is removed and its source is cancelled and
        // disposed. A default token never fires, so the entry then waits for an explicit removal.
        cancellationToken.Register(() => RemoveCtFromCancellationMap(GetCancellationDictionaryKey(scanId, eventId), true));

        return cts;
    }

    /// <summary>
    /// Works by prefix over a snapshot of the keys. For example, key "scan1" matches
    /// "scan1-&lt;guid&gt;" entries for every event of that scan.
    /// </summary>
    public void RemoveAllCtFromCancellationMap(string key, bool shouldCancelCts) =>
        CancellationTokensMap.Keys
            .Where(scanCancellationMapKey =>
                scanCancellationMapKey.StartsWith(key, StringComparison.Ordinal))
            .ForEach(scanAndEventId => RemoveCtFromCancellationMap(scanAndEventId, shouldCancelCts));

    public void RemoveCtFromCancellationMap(string scanId, Guid eventId, bool shouldCancelCts) =>
        RemoveCtFromCancellationMap(GetCancellationDictionaryKey(scanId, eventId), shouldCancelCts);

    private void RemoveCtFromCancellationMap(string scanAndEventId, bool shouldCancelCts)
    {
        // TryRemove lets only one caller win, so a later removal of the same key returns here and
        // does nothing.
        if (!CancellationTokensMap.TryRemove(scanAndEventId, out var cancellationTokenSource))
        {
            return;
        }

        CancelToken(shouldCancelCts, cancellationTokenSource);
    }

    private static void CancelToken(bool shouldCancelCts, CancellationTokenSource ctSource)
    {
        if (shouldCancelCts)
        {
            try
            {
                // A source that is already disposed throws here. The error is logged and Dispose
                // is skipped.
                ctSource.Cancel();
            }
            catch (ObjectDisposedException e)
            {
                Log.Error(e, "({LibraryName}) Could not cancel cancellation token because it was already disposed.", LoggerName.MDSS);
                return;
            }
        }
        
        ctSource.Dispose();
    }

    /// <summary>
    /// The Guid renders in its default hyphenated form after "scanId-".
    /// </summary>
    private static string GetCancellationDictionaryKey(string scanId, Guid eventId) => $"{scanId}-{eventId}";
}
