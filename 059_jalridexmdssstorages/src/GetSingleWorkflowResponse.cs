/*
 * RPC reply carrying the requested workflow, which may be null.
 */
using jalridex.mdss.eventbus.common;
using jalridex.optel;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class GetSingleWorkflowResponse : RpcResponse
{
    public WorkflowDto? Workflow { get; set; }
}
