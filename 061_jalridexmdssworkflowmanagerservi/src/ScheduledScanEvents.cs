/*
 * Declares the serializable messages for creating, deleting, updating, querying and unscheduling
 * scheduled scans, and their RpcResponse results. Requests derive from EventBusInternalMessage and
 * hold data only. ScheduledScanDbQueryEvent pairs an optional filter with a selector naming which
 * query to run.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
public sealed class CreateScheduledScanEvent : EventBusInternalMessage
{
    public required ScheduledScanDto ScheduledScanDto { get; set; }
}

[Serializable]
internal sealed class DeleteScheduledScanEvent : EventBusInternalMessage
{
    /// <summary>
    /// The empty-collection default gives the property a non-null starting value, but required
    /// still makes each object initializer set it.
    /// </summary>
    public required IEnumerable<string> ScheduledScanIds { get; set; } = [];
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal sealed class RemoveScansFromSchedulerEvent : EventBusInternalMessage
{
    public required IEnumerable<string> ScanScheduleIds { get; set; }
}

[Serializable]
internal sealed class CreateScheduledScanRpcResponse : RpcResponse
{
    public string ScheduledScanId { get; set; }
}

[Serializable]
internal sealed class DeleteScheduledScanRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class RemoveScansFromSchedulerRpcResponse : RpcResponse
{
}

[Serializable]
public sealed class UpdateScheduledScanRpcResponse : RpcResponse
{
}

[Serializable]
internal sealed class ScheduledScanDbQueryEvent : EventBusInternalMessage
{
    /// <summary>
    /// Not required and may be null, unlike QueryToCall beside it.
    /// </summary>
    public GetScheduledScanEventFilter Filter { get; init; }
    /// <summary>
    /// Starts as GetByEventFilter, but required still forces every initializer to name the query.
    /// </summary>
    public required GetScheduledScanQueryToCall QueryToCall { get; init; } =
        GetScheduledScanQueryToCall.GetByEventFilter;
}

// used to return message from filtered query
internal sealed class GetScheduledScanQueryEventRpcResponse : RpcResponse
{
    public IEnumerable<ScheduledScanDto> ScheduledScans { get; init; }
}

[Serializable]
public sealed class UpdateScheduledScanEvent : EventBusInternalMessage
{
    public required string ScheduledScanId { get; set; }
    /// <summary>
    /// Only the id is required: the DTO and UpdateParameters may both be null, so a receiver cannot
    /// assume either is present.
    /// </summary>
    public ScheduledScanDto ScheduledScanDto { get; set; }
    public UpdateScheduledScanParameters UpdateParameters { get; set; }
}
