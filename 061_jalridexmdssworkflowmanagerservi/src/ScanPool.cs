/*
 * Declares the serializable message shapes for scan pool traffic. Request types derive from the
 * event bus base messages and carry inputs, and RpcResponse subclasses carry results back. None
 * holds logic: each is a plain property bag, so sender and receiver must agree on property names
 * and types for serialization to round-trip. GetSingleScanPoolEvent nests a SingleScanPoolFilter
 * instead of holding the id directly.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class ImportScanPoolRpcResponse : RpcResponse
{
    /// <summary>
    /// Neither id is required, so either can be null when a response leaves it unset; init-only
    /// fixes each value once the object is built.
    /// </summary>
    public string ImportedScanPoolId { get; init; }
    public string ReplacedDefaultPoolId { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class UpdateScanPoolRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal class WorkflowValidationScanPoolRpcResponse : RpcResponse
{
    public string ScanPoolResponse { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal sealed class UpdateScanPoolEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The pool id travels beside the update DTO, not inside it, and required makes every object
    /// initializer supply both.
    /// </summary>
    public required string ScanPoolId { get; set; }

    public required UpdateScanPoolDto ScanPool { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal class WorkflowValidationScanPoolEvent : EventBusInternalLogMessage
{
    public required ValidatedEventOperationType OperationType { get; init; }
    public required string ScanPoolEvent { get; init; }
}

/// <summary>
/// Carries no fields of its own; only the message type tells the receiver what is asked.
/// </summary>
[Serializable]
internal sealed class GetMultipleScanPoolsEvent : EventBusInternalMessage
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal sealed class GetSingleScanPoolEvent : EventBusInternalMessage
{
    public required SingleScanPoolFilter SingleScanPoolFilter { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal sealed class SingleScanPoolFilter
{
    public string ScanPoolId { get; init; }
}

[Serializable]
internal sealed class GetMultipleScanPoolsRpcResponse : RpcResponse
{
    public IEnumerable<ScanPoolDto> ScanPools { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetSingleScanPoolRpcResponse : RpcResponse
{
    public ScanPoolDto ScanPool { get; set; }
}
