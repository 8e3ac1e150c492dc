/*
 * Holds the parsed health status; it stays null whenever the probe failed.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning;

public sealed class GetLoadStatusMdCoreQueryResponse : HandlerResponse
{
    public ScanInstanceHealthStatus? ScanInstanceHealthStatus { get; init; }
}
