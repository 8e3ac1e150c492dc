/*
 * Replies for deleting a scan, which carries no data, and for starting one, which returns the
 * scan's ID.
 */
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class DeleteScanRpcResponse : RpcResponse;

[Serializable]
internal sealed class StartScanRpcResponse : RpcResponse
{
    public string ScanId { get; set; }
}
