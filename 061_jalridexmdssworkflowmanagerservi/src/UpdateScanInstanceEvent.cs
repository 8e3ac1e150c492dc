using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Event to update a scan instance
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class UpdateScanInstanceEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// ScanInstance to update.
    /// </summary>
    public required string ScanInstanceId { get; set; }

    /// <summary>
    /// The updated scan instance information.
    /// </summary>
    public required UpdateScanInstanceDto ScanInstance { get; set; }
}
