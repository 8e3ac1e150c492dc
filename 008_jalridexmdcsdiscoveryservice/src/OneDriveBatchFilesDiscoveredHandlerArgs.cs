/*
 * Event data for one batch of discovered OneDrive files, together with their scan and a
 * cancellation token.
 */
using System.Collections.Concurrent;
using jalridex.mdcs.microsoft;

namespace jalridex.mdcs.discovery.service;

public sealed class OneDriveBatchFilesDiscoveredHandlerArgs : EventArgs
{
    internal IEnumerable<OneDriveFile> BatchDriveFiles { get; init; }
    internal Scan Scan { get; init; }
    internal CancellationToken CancellationToken { get; init; }
}
