/*
 * RPC reply holding the matched scans, which may be null, plus a separate total count.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.core.events;

public class GetScanEventRpcResponse : RpcResponse
{
    public IEnumerable<ScanDto>? Scans { get; init; }
    public long TotalCount { get; init; }
}
