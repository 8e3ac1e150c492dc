/*
 * Base for work items queued to the discovery worker, carrying the scan, a cancellation token and
 * a real-time flag.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

/// <summary>
///     The processor input.
/// </summary>
internal abstract class ProcessorInput
{
    internal abstract bool IsFromRealTime { get; }
    public Scan Scan { get; init; } = null!;

    public CancellationToken CancellationToken { get; init; }
}
