/*
 * RPC replies for workflow operations: add returns the new workflow ID, the snapshot lookup
 * returns a List of ScanWorkflowSnapshotDto, single and list lookups return WorkflowDto values,
 * and delete and update carry no data.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class AddWorkflowRpcResponse : RpcResponse
{
    public string WorkflowId { get; set; }
}

[Serializable]
internal sealed class DeleteWorkflowRpcResponse : RpcResponse;

[Serializable]
internal sealed class GetScanWorkflowSnapshotsFromScanRpcResponse : RpcResponse
{
    public List<ScanWorkflowSnapshotDto> ScanWorkflowSnapshots { get; set; }
}

[Serializable]
internal sealed class GetWorkflowRpcResponse : RpcResponse
{
    public WorkflowDto Workflow { get; set; }
}

[Serializable]
internal class GetWorkflowsRpcResponse : RpcResponse
{
    public List<WorkflowDto> Workflows { get; set; }
}

[Serializable]
internal sealed class UpdateWorkflowRpcResponse : RpcResponse;
