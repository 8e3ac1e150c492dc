using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The event to add a scan instance.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class AddScanInstanceEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The scan instance to add.
    /// </summary>
    public required AddScanInstanceDto ScanInstance { get; set; }
}
