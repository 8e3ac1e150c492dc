/*
 * RPC reply that holds one workflow, which may be null.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

[Serializable]
public sealed class GetSingleWorkflowResponse : RpcResponse
{
    public WorkflowDto? Workflow { get; set; }
}
