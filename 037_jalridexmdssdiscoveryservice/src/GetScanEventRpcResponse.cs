/*
 * RPC reply to a scan query, carrying the matching scans and a total count.
 */
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.discovery.service;

public class GetScanEventRpcResponse : RpcResponse
{
    public IEnumerable<ScanDto>? Scans { get; init; }
    public long TotalCount { get; init; }
}
