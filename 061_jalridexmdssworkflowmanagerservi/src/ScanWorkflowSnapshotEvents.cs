/*
 * Defines serializable request messages for reading scan workflow snapshots and for generating or
 * updating their remediation statistics, plus the RpcResponse types returned for snapshot reads
 * and imports. Every request derives from EventBusInternalMessage, so these types carry data only.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
public sealed class GetScanWorkflowSnapshotByIdEvent : EventBusInternalMessage
{
    public required string ScanWorkflowSnapshotId { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GetScanWorkflowSnapshotsFromScanEvent : EventBusInternalMessage
{
    public required string ScanId { get; set; }
    /// <summary>
    /// Nullable, so a request can leave it unset as well as send true or false, and the receiver
    /// sees three states.
    /// </summary>
    public bool? IsExport { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GenerateWorkflowSnapShotsRemediationsStatisticsEvent : EventBusInternalMessage
{
    public required string ScanId { get; set; }
    public required bool IsOrchestrated { get; set; }
    public required string StatisticsIdentifier { get; set; }
    
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class UpdateWorkflowSnapShotsRemediationsStatisticsEvent : EventBusInternalMessage
{
    /// <summary>
    /// Required, so each initializer must supply the whole map, even if it is empty.
    /// </summary>
    public required Dictionary<string, RemediationsStatisticsProjectionDto> RemediationsStatisticsProjections
    {
        get;
        set;
    }
}

[Serializable]
internal sealed class GetScanWorkflowSnapshotByIdRpcResponse : RpcResponse
{
    public ScanWorkflowSnapshotDto ScanWorkflowSnapshot { get; set; }
}

[Serializable]
internal sealed class GetScanWorkflowSnapshotsFromScanRpcResponse : RpcResponse
{
    public IEnumerable<ScanWorkflowSnapshotDto> ScanWorkflowSnapshots { get; set; }
}

/// <summary>
/// Adds no fields, so a reply reports only what the RpcResponse base itself carries.
/// </summary>
[Serializable]
internal sealed class ImportScanWorkflowSnapshotRpcResponse : RpcResponse
{
}
