using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Event to get ScanInstances
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class GetSingleScanInstanceEvent : EventBusInternalMessage
{
    /// <summary>
    /// The scan instance to retrieve.
    /// </summary>
    public required SingleScanInstanceFilter SingleScanInstanceFilter { get; set; }
}
