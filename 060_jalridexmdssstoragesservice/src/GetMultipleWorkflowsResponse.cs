/*
 * RPC response returning workflows of the core infrastructure WorkflowDto type; the list starts
 * empty, so a response built without workflows enumerates as empty.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;
using WorkflowDto = jalridex.mdss.core.infrastructure.WorkflowDto;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetMultipleWorkflowsResponse : RpcResponse
{
    public List<WorkflowDto> Workflows { get; set; } = [];
}
