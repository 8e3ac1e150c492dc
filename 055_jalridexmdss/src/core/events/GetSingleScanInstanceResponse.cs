/*
 * Serializable RPC reply carrying one scan instance, which may be null.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.core.events;

[Serializable]
public sealed class GetSingleScanInstanceResponse : RpcResponse
{
    public ScanInstanceDto? ScanInstance { get; set; }
}
