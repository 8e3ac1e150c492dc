/*
 * Declares serializable bus messages for adding, deleting, reading, importing, updating,
 * refreshing and setting the default workflow, along with their RpcResponse types. Requests that
 * change workflows derive from EventBusInternalLogMessage, while reads and refreshes derive from
 * EventBusInternalMessage. Every type holds data only, and several response classes add no fields
 * over RpcResponse.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class AddWorkflowEvent : EventBusInternalLogMessage
{
    public required AddWorkflowDto Workflow { get; set; }
    /// <summary>
    /// Defaults to false, so only callers that set it mark the add as coming from onboarding.
    /// </summary>
    public bool IsRequestFromOnboarding { get; set; } = false;
}

[Serializable]
internal sealed class DeleteWorkflowEvent : EventBusInternalLogMessage
{
    public required string WorkflowId { get; set; }
}

[Serializable]
internal sealed class GetMultipleWorkflowsEvent : EventBusInternalMessage
{
    public required MultipleWorkflowsFilter MultipleWorkflowsFilter { get; set; }
    /// <summary>
    /// A plain bool, so it reads false when the sender does not set it.
    /// </summary>
    public bool IsExport { get; set; }
}

[Serializable]
internal sealed class GetSingleWorkflowEvent : EventBusInternalMessage
{
    public required SingleWorkflowFilter SingleWorkflowFilter { get; set; }
}

[Serializable]
internal sealed class ImportWorkflowEvent : EventBusInternalLogMessage
{
    public required ImportWorkflowDto Workflow { get; set; }
    /// <summary>
    /// Required list of storages sent with the imported workflow; an empty list still satisfies
    /// required.
    /// </summary>
    public required List<NewStorage> Storages { get; set; }
}

/// <summary>
/// Carries no fields; only its type distinguishes it from the single-workflow refresh below.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class RefreshAllWorkflowsSupportedTechnologiesEvent : EventBusInternalMessage
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class RefreshWorkflowSupportedTechnologiesEvent : EventBusInternalMessage
{
    public required string WorkflowId { get; init; }
}

[Serializable]
internal sealed class AddWorkflowRpcResponse : RpcResponse
{
    public string WorkflowId { get; set; }
}

[Serializable]
internal sealed class DeleteWorkflowRpcResponse : RpcResponse
{
}

[Serializable]
internal sealed class GetSingleWorkflowRpcResponse : RpcResponse
{
    public WorkflowDto Workflow { get; set; }
}

[Serializable]
internal sealed class GetMultipleWorkflowRpcResponse : RpcResponse
{
    public IEnumerable<WorkflowDto> Workflows { get; set; }
}

[Serializable]
internal sealed class ImportWorkflowRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class RefreshWorkflowSupportedTechnologiesRpcResponse : RpcResponse
{
    public WorkflowDto Workflow { get; set; }
}

[Serializable]
internal sealed class SetDefaultWorkflowRpcResponse : RpcResponse
{
}

[Serializable]
internal sealed class UpdateWorkflowRpcResponse : RpcResponse
{
}

[Serializable]
internal sealed class SetDefaultWorkflowEvent : EventBusInternalLogMessage
{
    public required string WorkflowId { get; set; }
}

[Serializable]
internal sealed class UpdateWorkflowEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The id is kept apart from the update DTO, and required makes every initializer supply both.
    /// </summary>
    public required string WorkflowId { get; set; }
    public required UpdateWorkflowDto Workflow { get; set; }
}
