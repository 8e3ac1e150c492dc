/*
 * RPC replies for adding, deleting, listing and updating scan instances; the add reply returns the
 * new instance's ID, the list reply returns a List of ScanInstanceDto, and the others carry no
 * data.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class AddScanInstanceRpcResponse : RpcResponse
{
    public string ScanInstanceId { get; set; }
}

[Serializable]
internal sealed class DeleteScanInstanceRpcResponse : RpcResponse;

[Serializable]
internal class GetScanInstancesRpcResponse : RpcResponse
{
    public List<ScanInstanceDto> ScanInstances { get; set; }
}

[Serializable]
internal sealed class UpdateScanInstanceRpcResponse : RpcResponse;
