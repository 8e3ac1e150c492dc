using System;
using System.Threading;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Per-scan timing snapshot captured by the two-thread walker. Lets operators answer
/// "where did the time go?" without parsing logs — the summary log line
/// surfaces how much of the wall-clock was spent in fetch (wire), persist (DB + blob),
/// and parse (regex-driven type detection), and how many nodes actually landed in the DB
/// (vs. how many were silently dropped on persist failure).
/// </summary>
internal sealed class WalkMetrics
{
    /// <summary>
    /// Sums are kept as long ticks rather than TimeSpan so Interlocked.Add can update them
    /// atomically; the getters rebuild TimeSpan, e.g. 15,000,000 ticks reads back as 1.5 seconds.
    /// </summary>
    private long _fetchTicks;
    private long _persistTicks;
    /// <summary>
    /// Each getter reads its own field, so a snapshot taken while threads still add may mix totals
    /// from slightly different moments.
    /// </summary>
    private long _parseTicks;
    /// <summary>
    /// AddPersistedNodes adds any int, so a zero call leaves the count unchanged and a negative one
    /// lowers it; callers pass only the nodes that landed.
    /// </summary>
    private int _persistedNodeCount;

    /// <summary>
    /// Accumulates wall-clock spent in the FetchFileAsync await sites (HTTP wire time —
    /// the dominant cost on remote SMB-over-HTTP shares).
    /// </summary>
    public void AddFetch(TimeSpan elapsed) => Interlocked.Add(ref _fetchTicks, elapsed.Ticks);

    /// <summary>
    /// Accumulates wall-clock spent in the per-item persist transaction (DB writes +
    /// data-blob save). Excludes commit/checkpoint waits, which DecorateScan owns.
    /// </summary>
    public void AddPersist(TimeSpan elapsed) => Interlocked.Add(ref _persistTicks, elapsed.Ticks);

    /// <summary>
    /// Accumulates wall-clock spent inside the synchronous file-meta + driver-type
    /// detection chain (regex matching against the file name).
    /// </summary>
    public void AddParse(TimeSpan elapsed) => Interlocked.Add(ref _parseTicks, elapsed.Ticks);

    /// <summary>
    /// Increments the count of nodes that successfully persisted into the pending
    /// transaction. Stat nodes downgraded on persist failure, data-blob failures, and
    /// dedup/cycle-skipped nodes are excluded — the count represents durable evidence.
    /// </summary>
    public void AddPersistedNodes(int count) => Interlocked.Add(ref _persistedNodeCount, count);

    /// <summary>Total wall-clock spent in walk-thread fetch calls.</summary>
    public TimeSpan FetchElapsed => TimeSpan.FromTicks(Volatile.Read(in _fetchTicks));

    /// <summary>Total wall-clock spent in apply-thread persist transactions (DB + blob).</summary>
    public TimeSpan PersistElapsed => TimeSpan.FromTicks(Volatile.Read(in _persistTicks));

    /// <summary>Total wall-clock spent inside the synchronous parse chain.</summary>
    public TimeSpan ParseElapsed => TimeSpan.FromTicks(Volatile.Read(in _parseTicks));

    /// <summary>Number of nodes that committed cleanly (rows that survived to durable evidence).</summary>
    public int PersistedNodeCount => Volatile.Read(in _persistedNodeCount);
}
