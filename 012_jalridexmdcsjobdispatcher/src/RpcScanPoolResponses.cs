/*
 * RPC replies for adding, deleting, listing and updating scan pools; the add reply returns the new
 * pool's ID, the list reply returns a List of ScanPoolDto, and the others carry no data.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class AddScanPoolRpcResponse : RpcResponse
{
    public string ScanPoolId { get; set; }
}

[Serializable]
internal sealed class DeleteScanPoolRpcResponse : RpcResponse;

[Serializable]
internal sealed class GetScanPoolsRpcResponse : RpcResponse
{
    public List<ScanPoolDto> ScanPools { get; set; }
}

[Serializable]
internal sealed class UpdateScanPoolRpcResponse : RpcResponse;
