using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.remediations;

/// <summary>
/// Handles events related to the manipulation of cancellation tokens of asynchronous jobs picked up by the MDSS.
/// </summary>
public sealed class CancellationEventHandler: ICancellationEventHandler {
	/// <summary>
	/// Removes all <see cref="System.Threading.CancellationToken" />
	/// objects corresponding to a certain scan and event.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <param name="shouldCancelCts">
	/// Whether or not to invoke
	/// <see cref="System.Threading.CancellationTokenSource.Cancel()" />
	/// on the removed <see cref="System.Threading.CancellationTokenSource" />s.
	/// </param>
	public void RemoveAllCtFromCancellationMap(string key, bool shouldCancelCts) {
		// This is a substring match, so a scan ID also removes every entry for that scan, and a
		// short key can match several scans.
		CancellationTokensMap.Keys.Where(
			scanCancellationMapKey => scanCancellationMapKey.Contains(key, StringComparison.Ordinal)
		).ForEach(
			scanAndEventId => RemoveCtFromCancellationMap(scanAndEventId, shouldCancelCts)
		);
	}

	/// <summary>
	/// Removes an entry in this <see cref="CancellationEventHandler" />.
	/// </summary>
	/// <param name="scanId">The ID of the scan.</param>
	/// <param name="eventId">The ID of the event.</param>
	/// <param name="objectId">The object ID.</param>
	public void RemoveCtFromCancellationMap(string scanId, Guid eventId, string objectId, bool shouldCancelCts)
		=> RemoveCtFromCancellationMap(GetCancellationDictionaryKey(scanId, eventId, objectId), shouldCancelCts);

	/// <summary>
	/// Returns a new instance of type
	/// <see cref="System.Threading.CancellationTokenSource" />
	/// and adds an entry in this <see cref="CancellationEventHandler" />.
	/// </summary>
	/// <param name="eventId">The event identifier.</param>
	/// <param name="scanId">The scan identifier.</param>
	/// <param name="objectId">The object identifier.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>
	/// The location of the instance of <see cref="CancellationTokenSource" /> associated
	/// with the specified class instance of <see cref="CancellationEventHandler" />.
	/// </returns>
	public CancellationTokenSource RegisterCancellationTokenSource(
		Guid eventId, string scanId, string objectId, CancellationToken cancellationToken = default) {
		var ctSource = new CancellationTokenSource();
		// TryAdd leaves an existing source in place, so a repeated registration returns a new
		// source that is not tracked.
		CancellationTokensMap.TryAdd(GetCancellationDictionaryKey(scanId, eventId, objectId), ctSource);

		// When the caller token is cancelled, the entry is removed and the tracked source is
		// cancelled too.
		cancellationToken.Register(() => RemoveCtFromCancellationMap(GetCancellationDictionaryKey(
			scanId, eventId, objectId), shouldCancelCts: true));

		return ctSource;
	}

	/// <summary>
	/// Keys are "scanId-eventId-objectId", so several keys can share one scan ID prefix.
	/// </summary>
	private ConcurrentDictionary<string, CancellationTokenSource> CancellationTokensMap { get; } = new();

	private static string GetCancellationDictionaryKey(string scanId, Guid eventId, string objectId) =>
		$"{scanId}-{eventId}-{objectId}";

	private void RemoveCtFromCancellationMap(string scanAndEventId, bool shouldCancelCts) {
		// A missing key does nothing, so a second removal of the same entry is harmless.
		if(!CancellationTokensMap.TryRemove(scanAndEventId, out var ctSource)) {
			return;
		}

		CancelToken(shouldCancelCts, ctSource);
	}

	private static void CancelToken(bool shouldCancelCts, CancellationTokenSource? ctSource) {
		if(ctSource is null) {
			return;
		}

		if(shouldCancelCts) {
			try {
				// Cancel runs before Dispose, so linked callbacks see the cancellation first.
				ctSource.Cancel();
			} catch (ObjectDisposedException e) {
				Log.Error(e, "({LibraryName}) Could not cancel cancellation token because it was already disposed.",
					LoggerName.Remediations);
				// On this path Dispose is skipped, since the source is already disposed.
				return;
			}
		}

		ctSource.Dispose();
	}
}
