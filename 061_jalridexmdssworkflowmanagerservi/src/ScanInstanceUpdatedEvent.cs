using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The scan instance updated event
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class ScanInstanceUpdatedEvent : EventBusInternalMessage
{
    /// <summary>
    /// The scan pool id
    /// </summary>
    public required string ScanPoolId { get; init; }

    /// <summary>
    /// The ID of the updated scan instance
    /// </summary>
    public required string ScanInstanceId { get; init; }

    /// <summary>
    /// The scan instance type
    /// </summary>
    public ScanInstanceTypeDto? ScanInstanceType { get; init; }

    /// <summary>
    /// The server url
    /// </summary>
    public string? Url { get; init; }
}
