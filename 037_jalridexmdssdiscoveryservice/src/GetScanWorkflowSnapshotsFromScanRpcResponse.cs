/*
 * RPC reply that carries the workflow snapshots found for a scan; the collection may be null.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

[Serializable]
public sealed class GetScanWorkflowSnapshotsFromScanRpcResponse : RpcResponse
{
    public IEnumerable<ScanWorkflowSnapshotDto>? ScanWorkflowSnapshots { get; set; }
}
